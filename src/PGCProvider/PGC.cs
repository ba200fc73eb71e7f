namespace PenPusher.PGCProvider
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only metadata goes through the formatter; the raw bytes are written to a separate .pgc file
    /// named by the serialization id.
    /// </summary>
    [Serializable]
    public class PGC : ISerializable
    {
        public enum SourceDevice
        {
            Pen,
            File
        };


        private byte[] data;
        private readonly string[] pageIDs;
        private string penId;
        private string serializationId = null;
        private SourceDevice source;

        /// <summary>
        /// Loaded files have no page ids and the pen id "unknown"; only this constructor marks the
        /// source as File.
        /// </summary>
        public PGC(string path) : this(File.ReadAllBytes(path), new string[] { }, "unknown")
        {
            this.source = SourceDevice.File;
        }

        private readonly int VERSION = 2;
        public PGC(byte[] data, string[] pages, string penId)
        {
            this.data = data;
            this.pageIDs = pages;
            this.penId = penId;
        }

        protected PGC(SerializationInfo info, StreamingContext ctxt)
        {
            // Version 1 streams lack the "version" entry, so a failed lookup means version 1.
            int version = 1;
            try
            {
                version = info.GetInt32("version");
            }
            catch (Exception)
            {
                // ignore, version = 1
            }
            // The stored id restores the link to the .pgc file read back in OnDeserializedMethod.
            this.serializationId = info.GetString("pgcId");
            this.pageIDs = (String[]) info.GetValue("pages", typeof (String[]));
            this.penId = info.GetString("penid");

            // Source was added in version 2; older streams leave it at its default, Pen.
            if (version >= 2)
            {
                this.source = (SourceDevice)info.GetInt32("source");
            }
        }

        public SourceDevice Source
        {
            get { return source; }
        }

        public byte[] Data
        {
            get { return this.data; }
        }

        public String[] PageIDs
        {
            get { return this.pageIDs; }
        }

        public String PenID
        {
            get { return this.penId; }
        }

        public String SerializationID
        {
            set { this.serializationId = value; }
        }

        public override string ToString()
        {
            return "Pen: " + this.penId + ", Pages: " + String.Join(",", PageIDs) + ", Size: " + (this.data == null ? 0 : this.data.Length) + " bytes";
        }

        public bool HasPage(string page)
        {
            return this.PageIDs.Contains(page);
        }

        public void DeleteData()
        {
            this.data = null;
        }

        /// <summary>
        /// Bump VERSION and guard the read in the deserializing constructor when adding fields, so
        /// older streams still load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", VERSION);
            info.AddValue("pages", this.pageIDs);
            info.AddValue("penid", this.penId);
            info.AddValue("pgcId", this.serializationId);
            info.AddValue("source", (int) this.source);
        }

        private string GetPGCFilePath()
        {
            // With no SerializationID set, the name is just ".pgc", so every such document shares
            // one file.
            return GetPGCStorageDir() + Path.DirectorySeparatorChar + this.serializationId + ".pgc";
        }

        public static string GetPGCStorageDir()
        {
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.GetFullPath(appDataDir + Path.DirectorySeparatorChar + "PenPusherPC"
                                    + Path.DirectorySeparatorChar + "PGC");
        }

        /// <summary>
        /// Runs before GetObjectData; the bytes must reach disk here because they are not part of
        /// the serialized fields.
        /// </summary>
        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // After DeleteData nothing is written, and any existing .pgc file is left as it is.
            if (this.data == null)
            {
                return;
            }
            string pgcFilePath = GetPGCFilePath();
            string pgcBaseDir = Path.GetDirectoryName(pgcFilePath);
            if (!Directory.Exists(pgcBaseDir))
            {
                Directory.CreateDirectory(pgcBaseDir);
            }
            File.WriteAllBytes(pgcFilePath, this.data);
        }

        [OnSerialized()]
        internal void OnSerializedMethod(StreamingContext context)
        {
        }

        [OnDeserializing()]
        internal void OnDeserializingMethod(StreamingContext context)
        {
        }

        /// <summary>
        /// If the .pgc file is missing, Data stays null after loading.
        /// </summary>
        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            string pgcFile = GetPGCFilePath();
            if (File.Exists(pgcFile))
            {
                this.data = File.ReadAllBytes(pgcFile);
            }
        }
    }
}

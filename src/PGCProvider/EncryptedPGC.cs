namespace PenPusher.PGCProvider
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Pages read from an encrypted pen; the hub is sent them as they are.
    /// </summary>
    [Serializable]
    public class EncryptedPGC : PGC
    {
        public EncryptedPGC(byte[] data, string[] pages, string penId)
            : base(data, pages, penId)
        {
        }

        protected EncryptedPGC(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}

// Stand-in for the digital pen library and its USB service, a device that this machine lacks.
// A docked pen is a folder in the directory named by APC_PENS (default "pens"): the folder name
// is the pen id, each "<page address>.page" file a page, an optional "revisions" file holds the
// four revision lines, an "encrypted" file marks an encrypted pen and a "busy" file a page
// transaction held elsewhere. Each int returned is a pen library return code: 0 OK, 1 no such
// pen, 2 no such page, 3 page transaction already started. Page data is not encrypted here.
namespace Apc
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public static class ApcDevice
    {
        private const int OK = 0, NOSUCHPEN = 1, NOSUCHPAGE = 2, PAGETRANSACTIONALREADYSTARTED = 3;
        private const string PageEnding = ".page";

        private static readonly HashSet<string> transactions = new HashSet<string>();

        private static string PensDir
        {
            get { return Environment.GetEnvironmentVariable("APC_PENS") ?? "pens"; }
        }

        public static string[] GetAttachedPens()
        {
            return Directory.Exists(PensDir)
                ? Directory.GetDirectories(PensDir).Select(Path.GetFileName).OrderBy(id => id).ToArray()
                : new string[0];
        }

        public static int GetRevisions(string penId, out string[] revisions)
        {
            revisions = new string[4];
            if (!Directory.Exists(PenDir(penId)))
            {
                return NOSUCHPEN;
            }
            string file = Path.Combine(PenDir(penId), "revisions");
            string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            Array.Copy(lines, revisions, Math.Min(lines.Length, 4));
            return OK;
        }

        public static int IsEncrypted(string penId, out bool encrypted)
        {
            encrypted = File.Exists(Path.Combine(PenDir(penId), "encrypted"));
            return Directory.Exists(PenDir(penId)) ? OK : NOSUCHPEN;
        }

        public static int GetPageAddresses(string penId, out string[] pageAddresses)
        {
            pageAddresses = new string[0];
            if (!Directory.Exists(PenDir(penId)))
            {
                return NOSUCHPEN;
            }
            pageAddresses = Directory.GetFiles(PenDir(penId), "*" + PageEnding)
                .Select(Path.GetFileNameWithoutExtension).OrderBy(page => page).ToArray();
            return OK;
        }

        public static int StartPageTransaction(string penId)
        {
            if (!Directory.Exists(PenDir(penId)))
            {
                return NOSUCHPEN;
            }
            lock (transactions)
            {
                if (File.Exists(Path.Combine(PenDir(penId), "busy")) || !transactions.Add(penId))
                {
                    return PAGETRANSACTIONALREADYSTARTED;
                }
            }
            return OK;
        }

        /// <summary>
        /// Pen data: for each page its address line, its byte count line, then its bytes.
        /// </summary>
        public static int GetPages(string penId, string[] pages, out byte[] data)
        {
            data = null;
            if (!Directory.Exists(PenDir(penId)))
            {
                return NOSUCHPEN;
            }
            MemoryStream result = new MemoryStream();
            foreach (string page in pages)
            {
                byte[] bytes;
                try
                {
                    bytes = File.ReadAllBytes(PageFile(penId, page));
                }
                catch (IOException)
                {
                    return NOSUCHPAGE;
                }
                byte[] head = Encoding.UTF8.GetBytes(page + "\n" + bytes.Length + "\n");
                result.Write(head, 0, head.Length);
                result.Write(bytes, 0, bytes.Length);
            }
            data = result.ToArray();
            return OK;
        }

        public static int RemovePages(string penId, string[] pages)
        {
            if (!Directory.Exists(PenDir(penId)))
            {
                return NOSUCHPEN;
            }
            foreach (string page in pages)
            {
                File.Delete(PageFile(penId, page));
            }
            return OK;
        }

        public static int EndPageTransaction(string penId)
        {
            lock (transactions)
            {
                transactions.Remove(penId);
            }
            return Directory.Exists(PenDir(penId)) ? OK : NOSUCHPEN;
        }

        private static string PenDir(string penId)
        {
            return Path.Combine(PensDir, penId);
        }

        private static string PageFile(string penId, string page)
        {
            return Path.Combine(PenDir(penId), page + PageEnding);
        }
    }
}

/*
 * Test classes derive from TestEnvironment; test parallelization is disabled for the whole
 * assembly because every test shares PenDocumentStorage.Instance and Settings.Default. WaitFor
 * lets tests poll for asynchronous outcomes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PenPusher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PenPusherPC.Tests
{
    /// <summary>
    /// Points the program's data and settings folders at new temporary folders and empties the shared storage.
    /// </summary>
    public abstract class TestEnvironment
    {
        /// <summary>
        /// Runs once, before the first test class is constructed, so all tests share the same XDG
        /// folders.
        /// </summary>
        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
        }

        protected TestEnvironment()
        {
            PenDocumentStorage storage = PenDocumentStorage.Instance;
            // ToList copies first, since removing items while enumerating the storage itself would
            // change it mid-loop.
            foreach (PenDocument doc in storage.ToList())
            {
                storage.Remove(doc);
            }
        }

        protected static PenDocumentStorage Storage
        {
            get { return PenDocumentStorage.Instance; }
        }

        protected static string NewFolder()
        {
            // A new GUID per call keeps the folders of different tests and runs apart.
            string folder = Path.Combine(Path.GetTempPath(), "penpusher-test-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // At most 100 checks, 100 ms apart, which is about ten seconds.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            // The condition runs once more after the loop, so success on the last try still
            // passes; conditions with side effects, such as broadcasting, run again here.
            Assert.True(condition());
        }
    }
}

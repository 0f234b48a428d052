/*
 * Gives each test a private temporary copy of the sample board file and points ZALRORIO_DEVICE at
 * it. The indexer reads and rewrites its key=value lines, and Dispose deletes the copy.
 */
using System;
using System.IO;
using System.Linq;

namespace Tests {
    // A copy of the sample board file stubs/board.txt, named by ZALRORIO_DEVICE for the driver stand-in.
    internal class Board : IDisposable {
        public readonly string Path = System.IO.Path.GetTempFileName();

        public Board() {
            File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "board.txt"), Path, true);
            Environment.SetEnvironmentVariable("ZALRORIO_DEVICE", Path);
        }

        public string this[string key] {
            // Returns null for a missing key; SingleOrDefault throws if the key appears twice.
            get { return File.ReadAllLines(Path).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).SingleOrDefault(); }
            set { File.WriteAllLines(Path, File.ReadAllLines(Path).Select(l => l.StartsWith(key + "=") ? key + "=" + value : l)); }
        }

        public void Dispose() {
            File.Delete(Path);
        }
    }
}

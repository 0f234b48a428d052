// Stand-in for the shortcut that WScript.Shell's CreateShortcut gives on Windows. It implements
// the program's own IWshShortcut, since Mono has no type equivalence; Save writes the properties,
// one Name=value line each, to the shortcut's path instead of a .lnk file.
using System.IO;

namespace IWshRuntimeLibrary {
    internal class WshShortcut : IWshShortcut {
        public WshShortcut(string path) {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save() {
            File.WriteAllLines(FullName, new[] {
                "Arguments=" + Arguments,
                "Description=" + Description,
                "IconLocation=" + IconLocation,
                "TargetPath=" + TargetPath,
                "WindowStyle=" + WindowStyle,
                "WorkingDirectory=" + WorkingDirectory
            });
        }

        // The compiler asks for the interface's vtable placeholders here; nothing calls them.
        void IWshShortcut._VtblGap1_2() {
        }

        void IWshShortcut._VtblGap2_1() {
        }

        void IWshShortcut._VtblGap3_1() {
        }
    }
}

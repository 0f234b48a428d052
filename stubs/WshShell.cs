// Stand-in for Windows Script Host's WScript.Shell, which these machines do not have. Under Mono,
// Interaction.CreateObject("WScript.Shell") makes this class; on Windows the real COM object serves
// and this file is not built.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary {
    [ProgId("WScript.Shell")]
    public class WshShell {
        public IWshShortcut CreateShortcut(string path) {
            return new WshShortcut(path);
        }
    }
}

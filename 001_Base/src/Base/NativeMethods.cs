/*
 * Finds the program Windows would use to open a file, through the shell32 FindExecutable call, and
 * uses it to check whether a file has any handler and whether .fb2 files open with this
 * application's executable. The public FindExecutable asks the shell first and falls back to
 * AppUtilities.getSystemAss by extension when the shell returns nothing. From the resulting
 * command it keeps only the first quote-separated piece, and only if that piece names an existing
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Base {
    public class NativeMethods {
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        protected static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern Int64 FindExecutable(string lpFile, string lpDirectory, StringBuilder lpResult);
        public static bool HasExecutable(string path) {
            return !string.IsNullOrWhiteSpace(FindExecutable(path));
        }
        public static bool IsAssociated() {
            string ext = getTestFileName();
            string app = FindExecutable(ext);
            if (string.IsNullOrEmpty(app)) {
                return false;
            }
            return app.ToLower().Contains(config.ExeFile.ToLower());
        }
        private static string getTestFileName() {
            // A "$.fb2" file in the temp folder is created if it is missing, because the shell
            // lookup works on an existing file; creation errors are ignored and the path is still
            // returned.
            var ext = config.TempDir + "\\" + "$" + ".fb2";
            try {
                if (File.Exists(ext) == false) {
                    File.Create(ext).Close();
                }
            } catch { }
            return ext;
        }
        // берет программу с расширением, которую следует запустить
        public static string FindExecutable(string path) {
            if (string.IsNullOrEmpty(path)) {
                return "";
            }
            StringBuilder r = new StringBuilder(1024);
            FindExecutable(path, String.Empty, r);
            string exe = r.ToString();
            if (string.IsNullOrEmpty(exe)) {
                // на windows XP FindExecutable ничего не возвращает
                string cmd;
                AppUtilities.getSystemAss(AppUtilities.GetExtension(path), out exe, out cmd);
                if (!string.IsNullOrEmpty(cmd)) {
                    exe = cmd;
                }
            }
            if (!string.IsNullOrEmpty(exe)) {
                // Splitting a command such as "app.exe" "%1" on quotes makes app.exe the first
                // piece; the result is null when that piece is not an existing file or File.Exists
                // throws.
                var cmds = exe.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries).Where(str => !string.IsNullOrEmpty(str)).ToList();
                try {
                    if (cmds.Count > 0 && File.Exists(cmds[0])) {
                        exe = cmds[0];
                    } else {
                        exe = null;
                    }
                } catch {
                    exe = null;
                }
            }
            return exe;
        }
    }
}

/*
 * Adds or removes Explorer right-click entries for image files, driven by the command line: the
 * first argument is the executable path and an optional second argument picks registering or
 * removing. RegFileType first writes one CommandStore verb per recognition mode under HKLM and
 * collects their key names. It then hangs a cascading menu for each image extension under
 * SystemFileAssociations in HKCR, whose SubCommands value points back at those names. Each command
 * line passes the clicked file plus a numeric mode to the executable. Registry errors are
 * swallowed throughout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace RegSysMenu {
    class Program {
        static readonly string ShellExtOcrMenuFiles = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\CommandStore\shell\{0}";

        static void Main(string[] args) {
            if (args.Length > 0) {
                bool isReg = true;
                if (args.Length > 1) {
                    // Only a trimmed, case-insensitive "true" keeps registering; any other second
                    // argument, such as "false" or "no", switches to removal.
                    isReg = args[1].ToLower().Trim().Equals("true");
                }
                try {
                    // Any exception, such as a denied registry write, is swallowed, so the program
                    // ends with no message.
                    RegFileType(args[0], isReg);
                } catch {
                }
            }
            Application.Exit();
        }

        /// <summary>
        /// 右键文件菜单
        /// </summary>
        public static void RegFileType(string exePath, bool isReg) {
            if (string.IsNullOrEmpty(exePath)) {
                return;
            }
            // The opening quote around %1 is left open on purpose: appending the mode and a
            // closing quote gives, for example, "C:\Tools\Snip.exe" "%1 3", so the file path and
            // mode arrive as one quoted argument.
            var exeCmd = "\"" + exePath + "\" \"%1 ";
            var sub = new StringBuilder();
            // Each key becomes the mode number at the end of that verb's command; the value only
            // builds the key and caption name.
            var ocrTypes = new Dictionary<int, string>();
            ocrTypes.Add(0, "文本");
            ocrTypes.Add(1, "竖排");
            ocrTypes.Add(2, "表格");
            ocrTypes.Add(3, "公式");
            ocrTypes.Add(4, "翻译");
            foreach (var m in ocrTypes) {
                var name = "识别为" + m.Value;
                var subKey = string.Format(ShellExtOcrMenuFiles, name);
                if (isReg) {
                    using (var key = Registry.LocalMachine.OpenSubKey(subKey, true)
                            ?? Registry.LocalMachine.CreateSubKey(subKey)) {
                        key.SetValue("Icon", exePath);
                        key.SetValue("MUIVerb", name);
                        using (var commandKey = key.CreateSubKey(@"Command")) {
                            commandKey.SetValue("", exeCmd + m.Key + "\"");
                            commandKey.Close();
                        }
                        key.Close();
                    }
                    // The semicolon-separated list must match the CommandStore key names exactly,
                    // because the cascading menu's SubCommands value looks them up by name.
                    sub.Append(name + ";");
                } else {
                    try {
                        Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
                    } catch {
                    }
                }
            }
            try {
                // Runs in both modes and removes a verb under this other name from the same store.
                Registry.LocalMachine.DeleteSubKeyTree(string.Format(ShellExtOcrMenuFiles, "识别为图片"), false);
            } catch {
            }
            // The isReg test is needed because sub is never filled when removing, and removal must
            // still reach the per-extension cleanup below.
            if (isReg && sub.Length <= 0) {
                return;
            }
            var exts = new List<string>();
            exts.Add("png");
            exts.Add("jpg");
            exts.Add("jpeg");
            exts.Add("bmp");
            exts.Add("gif");
            // For example, "C:\Tools\Snip.exe" gives "Snip", used both as the cascading key name
            // and, with "(&O)", as its caption with O as the access key.
            var appName = Path.GetFileNameWithoutExtension(exePath);
            var previewName = "预览图片";
            var compressName = "压缩图片";
            var desktopName = "钉在桌面";
            foreach (var ext in exts) {
                //文件右键菜单
                //HKEY_CLASSES_ROOT\SystemFileAssociations\.your_file_ext\shell
                //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\CommandStore\shell\
                var subKey = "SystemFileAssociations\\." + ext + "\\shell";
                if (isReg) {
                    using (var key = Registry.ClassesRoot.OpenSubKey(subKey, true)
                        ?? Registry.ClassesRoot.CreateSubKey(subKey)) {
                        using (var verbKey = key.CreateSubKey(previewName)) {
                            verbKey.SetValue("Icon", exePath);
                            verbKey.SetValue("MUIVerb", previewName);
                            verbKey.SetValue("Position", "1");
                            using (var commandKey = verbKey.CreateSubKey(@"Command")) {
                                // Modes 10, 11 and 12 select preview, pin to desktop and compress,
                                // separate from the recognition modes 0 to 4.
                                commandKey.SetValue("", exeCmd + "10\"");
                                commandKey.Close();
                            }
                            verbKey.Close();
                        }
                        using (var verbKey = key.CreateSubKey(desktopName)) {
                            verbKey.SetValue("Icon", exePath);
                            verbKey.SetValue("MUIVerb", desktopName);
                            verbKey.SetValue("Position", "1");
                            using (var commandKey = verbKey.CreateSubKey(@"Command")) {
                                commandKey.SetValue("", exeCmd + "11\"");
                                commandKey.Close();
                            }
                            verbKey.Close();
                        }
                        using (var verbKey = key.CreateSubKey(compressName)) {
                            verbKey.SetValue("Icon", exePath);
                            verbKey.SetValue("MUIVerb", compressName);
                            verbKey.SetValue("Position", "1");
                            using (var commandKey = verbKey.CreateSubKey(@"Command")) {
                                commandKey.SetValue("", exeCmd + "12\"");
                                commandKey.Close();
                            }
                            verbKey.Close();
                        }
                        // This verb has no Command subkey; Explorer builds its submenu from the
                        // SubCommands list gathered above.
                        using (var verbKey = key.CreateSubKey(appName)) {
                            verbKey.SetValue("Icon", exePath);
                            verbKey.SetValue("MUIVerb", appName + "(&O)");
                            verbKey.SetValue("Position", "1");
                            verbKey.SetValue("SubCommands", sub.ToString());
                            verbKey.Close();
                        }
                        key.Close();
                    }
                } else {
                    try {
                        // Removal runs in one try block, so an exception on one name skips the
                        // remaining names for this extension.
                        foreach (var name in new[] { previewName, desktopName, compressName, appName }) {
                            Registry.ClassesRoot.DeleteSubKeyTree(subKey + "\\" + name, false);
                        }
                    } catch {
                    }
                }
                try {
                    // Like the CommandStore cleanup above, this runs in both modes and removes a
                    // verb named Program under each extension.
                    Registry.ClassesRoot.DeleteSubKeyTree(subKey + "\\Program", false);
                } catch {
                }
            }
        }
    }
}

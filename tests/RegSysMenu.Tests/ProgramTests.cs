/*
 * Runs RegSysMenu the way an installer would, by invoking its entry point with arguments, then
 * reads back what it wrote to Mono's registry. The static constructor moves that registry into a
 * fresh temp directory before any access. Each instance constructor deletes the command-store and
 * association trees, so every test starts empty. Value and AssertVerb check one verb key's icon,
 * display name and command line.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace RegSysMenu.Tests {
    /// <summary>
    /// 以安装程序的方式运行 RegSysMenu（入口点加参数），再从 Mono 的注册表读回结果
    /// </summary>
    public class ProgramTests {
        /// <summary>
        /// The space in this path makes AssertVerb check that the command wraps it in quotes.
        /// </summary>
        const string App = "/opt/Ocr App/OcrApp.exe";
        const string Store = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\CommandStore\shell";
        const string Assoc = "SystemFileAssociations";
        /// <summary>
        /// A verb's index here is the number expected in its command, e.g. 识别为表格 at index 2 expects
        /// "%1 2".
        /// </summary>
        static readonly string[] Verbs = { "识别为文本", "识别为竖排", "识别为表格", "识别为公式", "识别为翻译" };
        static readonly string[] Exts = { "png", "jpg", "jpeg", "bmp", "gif" };

        static ProgramTests() {
            // Mono 在首次访问注册表时读取此变量，测试不碰本机的注册表
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "RegSysMenu.Tests-" + Guid.NewGuid()));
        }

        public ProgramTests() {
            // Passing false makes each delete a no-op when the tree is absent, so the first test
            // does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(Store, false);
            Registry.ClassesRoot.DeleteSubKeyTree(Assoc, false);
        }

        static void Run(string[] args) {
            // Wrapping args in an object array passes it as Main's single string[] parameter.
            Assembly.Load("RegSysMenu").EntryPoint.Invoke(null, new object[] { args });
        }

        static object Value(RegistryKey root, string subKey, string name) {
            using (var key = root.OpenSubKey(subKey)) {
                // Yields null when the key is missing, so callers can assert absence and values
                // with one helper.
                return key?.GetValue(name);
            }
        }

        static void AssertVerb(RegistryKey root, string subKey, string name, int arg) {
            Assert.Equal(App, Value(root, subKey, "Icon"));
            Assert.Equal(name, Value(root, subKey, "MUIVerb"));
            // The default value must be the quoted path plus one quoted "%1 N" argument; for arg
            // 10 that is "/opt/Ocr App/OcrApp.exe" "%1 10", each part quoted.
            Assert.Equal("\"" + App + "\" \"%1 " + arg + "\"", Value(root, subKey + @"\Command", ""));
        }

        [Theory]
        [InlineData(App)]
        [InlineData(App, " TRUE ")]
        public void RegistersVerbsAndImageMenusAndRemovesOldKeys(params string[] args) {
            // Seeds stale keys the run is expected to delete.
            Registry.LocalMachine.CreateSubKey(Store + @"\识别为图片").Close();
            Registry.ClassesRoot.CreateSubKey(Assoc + @"\.png\shell\Program").Close();
            Run(args);
            for (var i = 0; i < Verbs.Length; i++) {
                AssertVerb(Registry.LocalMachine, Store + @"\" + Verbs[i], Verbs[i], i);
            }
            foreach (var ext in Exts) {
                var shell = Assoc + @"\." + ext + @"\shell\";
                AssertVerb(Registry.ClassesRoot, shell + "预览图片", "预览图片", 10);
                AssertVerb(Registry.ClassesRoot, shell + "钉在桌面", "钉在桌面", 11);
                AssertVerb(Registry.ClassesRoot, shell + "压缩图片", "压缩图片", 12);
                Assert.Equal("OcrApp(&O)", Value(Registry.ClassesRoot, shell + "OcrApp", "MUIVerb"));
                // All five verbs are joined with semicolons and end with a trailing one.
                Assert.Equal(string.Join(";", Verbs) + ";", Value(Registry.ClassesRoot, shell + "OcrApp", "SubCommands"));
            }
            Assert.Null(Registry.LocalMachine.OpenSubKey(Store + @"\识别为图片"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(Assoc + @"\.png\shell\Program"));
        }

        [Fact]
        public void UnregisterRemovesAllItWroteAndKeepsOtherVerbs() {
            Registry.ClassesRoot.CreateSubKey(Assoc + @"\.png\shell\Other").Close();
            Run(new[] { App });
            // The second run with "false" unregisters, while the Other key seeded above must
            // survive.
            Run(new[] { App, "false" });
            foreach (var verb in Verbs) {
                Assert.Null(Registry.LocalMachine.OpenSubKey(Store + @"\" + verb));
            }
            foreach (var ext in Exts) {
                foreach (var name in new[] { "预览图片", "钉在桌面", "压缩图片", "OcrApp" }) {
                    Assert.Null(Registry.ClassesRoot.OpenSubKey(Assoc + @"\." + ext + @"\shell\" + name));
                }
            }
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(Assoc + @"\.png\shell\Other"));
        }

        [Theory]
        [InlineData]
        [InlineData("")]
        public void WritesNothingWithoutAPath(params string[] args) {
            Run(args);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Store));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(Assoc));
        }
    }
}

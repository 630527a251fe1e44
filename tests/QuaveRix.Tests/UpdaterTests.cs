using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO.Compression;
using Microsoft.CSharp;
using Xunit;

namespace QuaveRix.Tests
{
    public class UpdaterTests
    {
        // Copies updater.exe and a QuaveRix.exe that records its arguments into a new folder,
        // writes a.zip with the given entries and runs "mono updater.exe -s a.zip -d dest" there.
        private static string RunUpdater(params string[] entries)
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "dest"));
            File.WriteAllText(Path.Combine(dir, "dest", "top.txt"), "old");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.exe"), Path.Combine(dir, "updater.exe"));
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "QuaveRix.exe") };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(\"a.tmp\", string.Join(\" \", a)); System.IO.File.Move(\"a.tmp\", \"args.txt\"); } }");
            Assert.False(result.Errors.HasErrors);
            using (var zip = ZipFile.Open(Path.Combine(dir, "a.zip"), ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                    {
                        writer.Write(entry.EndsWith("/") ? "" : "new");
                    }
                }
            }
            var info = new ProcessStartInfo("mono", "updater.exe -s a.zip -d dest") { WorkingDirectory = dir, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                // The error path ends in a message box: stop waiting once the log is complete.
                var log = Path.Combine(dir, "updater.log");
                for (int i = 0; i < 200 && !process.HasExited && !(File.Exists(log) && File.ReadAllText(log).EndsWith(entries[entries.Length - 1] + Environment.NewLine)); i++)
                {
                    Thread.Sleep(100);
                }
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            return dir;
        }

        [Fact]
        public void ExtractsArchiveAndStartsLauncher()
        {
            // "more/" has no entry of its own.
            var dir = RunUpdater("sub/", "sub/deep.txt", "more/inner.txt", "top.txt");
            var args = Path.Combine(dir, "args.txt");
            for (int i = 0; i < 100 && !File.Exists(args); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "dest", "sub", "deep.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "dest", "more", "inner.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "dest", "top.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "updater.exe")));
            var moved = File.ReadAllText(args).Split(' ');
            Assert.Equal("-rtf", moved[0]);
            Assert.True(File.Exists(Path.Combine(dir, moved[1])));
        }

        [Fact]
        public void RefusesEntryOutsideFolder()
        {
            var dir = RunUpdater("top.txt", "../x");
            var log = File.ReadAllText(Path.Combine(dir, "updater.log"));
            Assert.Contains("-s,a.zip,-d,dest", log);
            Assert.Contains("outside the destination folder", log);
            Assert.False(File.Exists(Path.Combine(dir, "x")));
            Assert.False(File.Exists(Path.Combine(dir, "args.txt")));
        }
    }
}

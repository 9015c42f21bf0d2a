namespace UpdaterTests
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Microsoft.CSharp;
    using Xunit;

    public class StubTests
    {
        private const string Probe = @"
            class Probe
            {
                static void Main()
                {
                    System.IO.File.WriteAllText(
                        System.Configuration.ConfigurationManager.AppSettings[""marker""],
                        typeof(Probe).Assembly.Location + ""\n"" + System.Environment.CurrentDirectory);
                }
            }";

        [Fact]
        public void StubRunsTheProgramFromItsTempCopy()
        {
            // A fresh root per run keeps concurrent or repeated runs from seeing each other's
            // files.
            string root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));
            string install = Path.Combine(root, "install"), temp = Path.Combine(root, "tmp"), marker = Path.Combine(root, "marker");
            Directory.CreateDirectory(install);
            Directory.CreateDirectory(temp);
            string built = Path.GetDirectoryName(typeof(StubTests).Assembly.Location);
            foreach (string file in new[] { "CharacterBuilderUpdater.exe", "ApplicationUpdate.Client.dll", "patcher_lib.dll" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(install, file));
            }
            var options = new CompilerParameters(new[] { "System.dll", "System.Configuration.dll" }, Path.Combine(install, "probe.exe"), false)
            {
                GenerateExecutable = true
            };
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, Probe).Errors);
            // The probe reads the marker path from this config, so the marker only appears if the
            // config reached the copy.
            File.WriteAllText(Path.Combine(install, "probe.config"),
                "<configuration><appSettings><add key=\"marker\" value=\"" + marker + "\"/></appSettings></configuration>");

            var start = new ProcessStartInfo("mono", "CharacterBuilderUpdater.exe probe.exe probe.config")
            {
                WorkingDirectory = install,
                UseShellExecute = false
            };
            // Mono takes its temp folder from TMPDIR, so the stub's copy lands where only this
            // test looks.
            start.EnvironmentVariables["TMPDIR"] = temp;
            using (Process stub = Process.Start(start))
            {
                Assert.True(stub.WaitForExit(60000));
                Assert.Equal(0, stub.ExitCode);
            }
            // The stub may exit before the probe it started writes the marker, so poll up to 600 ×
            // 100 ms, 60 s.
            for (int i = 0; i < 600 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }

            string copy = Assert.Single(Directory.GetDirectories(temp));
            // Ordinal sorting keeps the order stable. The copy holds the probe, its config under
            // the .exe.config name and the two libraries, but not the stub.
            Assert.Equal(new[] { "ApplicationUpdate.Client.dll", "patcher_lib.dll", "probe.exe", "probe.exe.config" },
                Directory.GetFiles(copy).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            // The probe ran from the copy while its working folder stayed the install folder.
            Assert.Equal(new[] { Path.Combine(copy, "probe.exe"), install }, File.ReadAllText(marker).Split('\n'));
        }
    }
}

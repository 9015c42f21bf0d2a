namespace UpdaterTests
{
    using System;
    using System.IO;
    using System.Threading;
    using ApplicationUpdate.Client;
    using Elevator;
    using Solid.Patcher;
    using Xunit;

    /// <summary>
    /// Runs the elevator as its Main does, on its own thread, until the tests are done; disposing
    /// stops it, and Run must then end.
    /// </summary>
    public sealed class ElevatorFixture : IDisposable
    {
        /// <summary>
        /// ProgramRunner.Run blocks for the elevator's whole lifetime, so it needs its own thread.
        /// </summary>
        private readonly Thread runner = new Thread(ProgramRunner.Run);

        public ElevatorFixture()
        {
            runner.Start();
            // Up to 101 attempts, 100 ms apart (about 10 s), until the remote object answers and
            // CheckFullyReady passes. After that the filter lets the last exception through.
            for (int i = 0; ; i++)
            {
                try
                {
                    Elevator = (UpdaterElevator)Activator.GetObject(typeof(UpdaterElevator), "ipc://alvivik_channel/WizardsElevatedProcessor");
                    Elevator.CheckFullyReady();
                    return;
                }
                catch (Exception) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public UpdaterElevator Elevator { get; private set; }

        public void Dispose()
        {
            Elevator.Stop();
            // Run must return within 10 s of Stop(), or the fixture reports a failure.
            Assert.True(runner.Join(10000), "Stop() did not end ProgramRunner.Run");
        }
    }

    /// <summary>
    /// Shares the collection with PatcherTests so the two never drive the one native library at the
    /// same time.
    /// </summary>
    [Collection("native patcher")]
    public class ElevatorTests : IClassFixture<ElevatorFixture>
    {
        private readonly UpdaterElevator elevator;

        public ElevatorTests(ElevatorFixture fixture)
        {
            elevator = fixture.Elevator;
            // The native library is one per process: a dropped patcher's finalizer would remove
            // the new one's state, so the old one is disposed first.
            if (elevator.Patcher != null)
            {
                elevator.Patcher.Dispose();
            }
            elevator.InitializePatcher("pkg", "Test", "SOFTWARE\\Test", "");
            // Cleared so that a location left by an earlier test cannot end the wait below at
            // once.
            elevator.PreProcessLocation = null;
        }

        /// <summary>
        /// Always runs at least one round and at most 100. Callers assert the state themselves,
        /// because reaching the limit is not reported.
        /// </summary>
        private void ProcessUntil(PatcherStates state)
        {
            int i = 0;
            do
            {
                elevator.ProcessEvents();
            }
            while (++i < 100 && elevator.CurrentPatcherState != state);
        }

        [Fact]
        public void ClientDrivesAPackageUpdateThroughTheElevator()
        {
            var package = new TestPackage("20260101", "a.txt", "b.txt");
            elevator.AddPackage("pkg", package.Url, package.Output);
            ProcessUntil(PatcherStates.Idle);

            Assert.Equal(PatcherStates.Idle, elevator.CurrentPatcherState);
            Assert.Equal(package.TotalBytes, elevator.TotalBytes);
            Assert.Equal(package.TotalBytes, elevator.BytesRead);
            Assert.True(File.Exists(Path.Combine(package.Output, "b.txt")));
        }

        [Fact]
        public void BlockPreProcessHoldsTheCopyUntilCleared()
        {
            var package = new TestPackage("20260101", "a.txt");
            elevator.BlockPreProcess = true;
            elevator.AddPackage("pkg", package.Url, package.Output);
            for (int i = 0; i < 100 && elevator.PreProcessLocation == null; i++)
            {
                elevator.ProcessEvents();
            }
            // One more round after the location appears shows the copy is still held while
            // BlockPreProcess is set.
            elevator.ProcessEvents();

            // The download lands in the package name plus "_p" under the output folder.
            Assert.Equal(Path.Combine(package.Output, "pkg_p"), elevator.PreProcessLocation);
            Assert.Equal(PatcherStates.PreProcess, elevator.CurrentPatcherState);
            Assert.False(File.Exists(Path.Combine(package.Output, "a.txt")));

            elevator.BlockPreProcess = false;
            ProcessUntil(PatcherStates.Idle);
            Assert.True(File.Exists(Path.Combine(package.Output, "a.txt")));
        }

        [Fact]
        public void UpdateRecordsReachTheKeyStore()
        {
            Guid application = Guid.NewGuid(), update = Guid.NewGuid();
            elevator.StartUpdate(application, update, new byte[] { 7 });
            elevator.SetUpdateInstallStage(application, UpdateInstallStage.EulaAccepted);
            Assert.Equal(UpdateInstallStage.EulaAccepted, CommonMethods.KeyStore.GetUpdateInstallStage(application));

            elevator.FinishUpdate(application);
            Assert.Equal(update, CommonMethods.KeyStore.GetInstalledUpdate(application));
            Assert.Equal(UpdateInstallStage.StageSuccess, CommonMethods.KeyStore.GetUpdateInstallStage(application));
        }

        [Fact]
        public void WritesAndDeletesFiles()
        {
            string path = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N") + ".rtf");
            elevator.WriteAllBytes(path, new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path));

            // Read-only, so DeleteFile has to remove a file that a plain delete would refuse.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            elevator.DeleteFile(path);
            Assert.False(File.Exists(path));
        }
    }
}

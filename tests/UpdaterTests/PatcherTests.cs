namespace UpdaterTests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Solid.Patcher;
    using Xunit;

    /// <summary>
    /// Solid.Patcher over the native stand-in, as the elevator drives it: the library is one per
    /// process, so these run one at a time.
    /// </summary>
    [Collection("native patcher")]
    public class PatcherTests
    {
        /// <summary>
        /// Runs one package on a fresh patcher and returns every state it reported. setup is called
        /// before AddPackage so that its handlers see the first events.
        /// </summary>
        private static List<PatcherStates> Update(TestPackage package, Action<Patcher> setup = null)
        {
            var states = new List<PatcherStates>();
            using (var patcher = new Patcher("Test", "Test", "SOFTWARE\\Test", ""))
            {
                patcher.StateChange += (name, handle, change) => states.Add(change.NewState);
                if (setup != null)
                {
                    setup(patcher);
                }
                Assert.True(patcher.AddPackage("pkg", package.Url, package.Output));
                // Stops at Idle or Failed, or after 100 rounds, whichever comes first.
                Pump(patcher, () => states.Contains(PatcherStates.Idle) || states.Contains(PatcherStates.Failed));
            }
            return states;
        }

        private static void Pump(Patcher patcher, Func<bool> done)
        {
            // done is tested before each round, so nothing is pumped if it already holds.
            for (int i = 0; i < 100 && !done(); i++)
            {
                patcher.ProcessEvents();
            }
        }

        [Fact]
        public void PackageUpdateRunsToAllTasksComplete()
        {
            var package = new TestPackage("20260101", "a.txt", "sub/b.txt");
            ulong bytesRead = 0, totalBytes = 0;
            var states = Update(package, patcher => patcher.Status += (name, handle, status) =>
            {
                bytesRead = status.BytesRead;
                totalBytes = status.TotalBytes;
            });
            // The full order of a successful update, ending back at Idle.
            Assert.Equal(new[] { PatcherStates.Prepare, PatcherStates.Download, PatcherStates.PreProcess, PatcherStates.Process,
                PatcherStates.PostProcess, PatcherStates.Save, PatcherStates.TaskComplete, PatcherStates.AllTasksComplete, PatcherStates.Idle }, states.ToArray());
            Assert.Equal(package.TotalBytes, totalBytes);
            Assert.Equal(package.TotalBytes, bytesRead);
            // Served files hold "content of <name> <version>", so the version in the text shows
            // which package was copied.
            Assert.Equal("content of sub/b.txt 20260101", File.ReadAllText(Path.Combine(package.Output, "sub", "b.txt")));
            // After success the manifest stays in the pkg_p folder.
            Assert.True(File.Exists(Path.Combine(package.Output, "pkg_p", "package.manifest")));
        }

        [Fact]
        public void PreProcessWaitHoldsTheCopyUntilTheHandlerLetsGo()
        {
            var package = new TestPackage("20260101", "a.txt");
            var states = new List<PatcherStates>();
            bool block = true;
            string downloadPath = null;
            using (var patcher = new Patcher("Test", "Test", "SOFTWARE\\Test", ""))
            {
                patcher.StateChange += (name, handle, change) => states.Add(change.NewState);
                patcher.PreProcess += (string name, int handle, out bool wait, out bool copy, out bool delete, PatcherPreProcessParam param) =>
                {
                    downloadPath = param.DownloadPath;
                    // Re-read on every call, so setting block to false lets the copy go on at the
                    // next round.
                    wait = block;
                    copy = true;
                    delete = true;
                };
                patcher.AddPackage("pkg", package.Url, package.Output);
                Pump(patcher, () => downloadPath != null);
                // Five extra rounds show the wait holds rather than merely not having been reached
                // yet.
                for (int i = 0; i < 5; i++)
                {
                    patcher.ProcessEvents();
                }
                Assert.Equal(PatcherStates.PreProcess, states[states.Count - 1]);
                Assert.False(File.Exists(Path.Combine(package.Output, "a.txt")));
                Assert.Equal(Path.Combine(package.Output, "pkg_p"), downloadPath);

                block = false;
                Pump(patcher, () => states.Contains(PatcherStates.Idle));
            }
            Assert.True(File.Exists(Path.Combine(package.Output, "a.txt")));
        }

        [Fact]
        public void InstalledPackageIsUpToDateUntilItsVersionFileIsDeleted()
        {
            var package = new TestPackage("20260101", "a.txt");
            Update(package);

            // With pkg.version still present, a second run finds the package up to date and skips
            // the download.
            Assert.DoesNotContain(PatcherStates.Download, Update(package));

            File.Delete(Path.Combine(package.Output, "pkg.version"));
            // a.txt is deleted as well, so its return proves the package was processed again.
            File.Delete(Path.Combine(package.Output, "a.txt"));
            Assert.Contains(PatcherStates.Process, Update(package));
            Assert.True(File.Exists(Path.Combine(package.Output, "a.txt")));
        }

        [Fact]
        public void NewVersionDeletesWhatTheOldOneListedAndTheNewOneDoesNot()
        {
            var package = new TestPackage("20260101", "kept.txt", "dropped.txt");
            Update(package);
            var next = new TestPackage("20260202", "kept.txt");
            // The served package now lists only kept.txt at the new version. dropped.txt stays on
            // the server but is no longer listed.
            File.Copy(Path.Combine(next.Served, "package.txt"), Path.Combine(package.Served, "package.txt"), true);
            File.Copy(Path.Combine(next.Served, "kept.txt"), Path.Combine(package.Served, "kept.txt"), true);

            Update(package);

            Assert.Equal("content of kept.txt 20260202", File.ReadAllText(Path.Combine(package.Output, "kept.txt")));
            // A file listed by the old version and not by the new one is removed from the output.
            Assert.False(File.Exists(Path.Combine(package.Output, "dropped.txt")));
        }

        [Fact]
        public void UnreachablePackageRaisesErrorAndFails()
        {
            var package = new TestPackage("20260101", "a.txt");
            var errors = new List<PatcherErrorTypes>();
            // Without package.txt only RetrievePackage is raised, once, and the update ends
            // Failed.
            File.Delete(Path.Combine(package.Served, "package.txt"));
            var states = Update(package, patcher => patcher.Error += (handle, error, time, message) => errors.Add(error));
            Assert.Equal(new[] { PatcherErrorTypes.RetrievePackage }, errors.ToArray());
            Assert.Equal(PatcherStates.Failed, states[states.Count - 1]);

            File.Delete(Path.Combine(package.Served, "a.txt"));
            package = new TestPackage("20260101", "a.txt");
            // The package list is served but a listed file is missing, which is a Download error
            // instead.
            File.Delete(Path.Combine(package.Served, "a.txt"));
            errors.Clear();
            states = Update(package, patcher => patcher.Error += (handle, error, time, message) => errors.Add(error));
            Assert.Equal(new[] { PatcherErrorTypes.Download }, errors.ToArray());
            Assert.Equal(PatcherStates.Failed, states[states.Count - 1]);
        }

        [Fact]
        public void PackageListRunsEachPackage()
        {
            var first = new TestPackage("20260101", "one.txt");
            var second = new TestPackage("20260101", "two.txt");
            string list = Path.Combine(first.Root, "list.txt");
            // One package per line: name, URL, output folder.
            File.WriteAllText(list, string.Format("first {0} {1}\nsecond {2} {3}\n", first.Url, first.Output, second.Url, second.Output));
            var listStates = new List<PackageListStates>();
            using (var patcher = new Patcher("Test", "Test", "SOFTWARE\\Test", ""))
            {
                patcher.PackageListStatus += (handle, param) =>
                {
                    // Only list-level events, which carry an empty PackageName, are recorded;
                    // per-package ones are skipped.
                    if (param.PackageName.Length == 0)
                    {
                        listStates.Add(param.State);
                    }
                };
                // A local list is passed as a file URI.
                Assert.True(patcher.AddPackageList("list", new Uri(list).AbsoluteUri));
                Pump(patcher, () => listStates.Contains(PackageListStates.UpdateComplete));
            }
            Assert.Equal(new[] { PackageListStates.Initializing, PackageListStates.Updating, PackageListStates.UpdateComplete }, listStates.ToArray());
            Assert.True(File.Exists(Path.Combine(first.Output, "one.txt")));
            Assert.True(File.Exists(Path.Combine(second.Output, "two.txt")));
        }

        [Fact]
        public void DownloadFetchesWhatItsMetaFileLists()
        {
            var package = new TestPackage("20260101", "a.txt", "b.txt");
            var states = new List<DownloadStates>();
            DownloadStatus last = new DownloadStatus();
            using (var patcher = new Patcher("Test", "Test", "SOFTWARE\\Test", ""))
            {
                patcher.DownloadStatus += (name, handle, status) =>
                {
                    states.Add(status.State);
                    last = status;
                };
                Assert.True(patcher.AddDownload("dl", package.Url, package.Output, ""));
                Pump(patcher, () => states.Contains(DownloadStates.Complete));
            }
            // With two listed files the sequence has two Download entries.
            Assert.Equal(new[] { DownloadStates.Initialize, DownloadStates.Prepare, DownloadStates.Download, DownloadStates.Download, DownloadStates.Complete }, states.ToArray());
            Assert.Equal(package.TotalBytes, last.BytesRead);
            Assert.True(File.Exists(Path.Combine(package.Output, "b.txt")));
            // Unlike AddPackage, which keeps pkg_p, a download leaves no "_p" folder behind.
            Assert.False(Directory.Exists(Path.Combine(package.Output, "dl_p")));
        }
    }
}

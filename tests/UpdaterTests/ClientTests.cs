namespace UpdaterTests
{
    using System;
    using System.IO;
    using ApplicationUpdate.Client;
    using Xunit;

    public class ClientTests
    {
        [Fact]
        public void KeyStoreRecordsAnUpdateFromStartToFinish()
        {
            Guid application = Guid.NewGuid(), update = Guid.NewGuid();

            CommonMethods.KeyStore.StartUpdate(application, update, new byte[] { 1, 2, 3 });
            CommonMethods.KeyStore.SetUpdateInstallStage(application, UpdateInstallStage.DownloadComplete);
            Assert.Equal(UpdateInstallStage.DownloadComplete, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            Assert.Equal(Guid.Empty, CommonMethods.KeyStore.GetInstalledUpdate(application));

            CommonMethods.KeyStore.FinishUpdate(application);
            Assert.Equal(update, CommonMethods.KeyStore.GetInstalledUpdate(application));
            Assert.Equal(UpdateInstallStage.StageSuccess, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            Assert.Equal(string.Format("i?idate={0:yyyy-MM-dd}&cuid={1}", DateTime.Now, update),
                CommonMethods.FormatInfoURL("i?idate={0}&cuid={1}", application));
        }

        [Fact]
        public void FreshInstallReadsAsFinished()
        {
            Guid application = Guid.NewGuid();
            Assert.Equal(UpdateInstallStage.StageSuccess, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            Assert.Equal(Guid.Empty, CommonMethods.KeyStore.GetInstalledUpdate(application));
        }

        [Fact]
        public void VerifyFilesChecksEveryListedFile()
        {
            var package = new TestPackage("20260101", "a.txt", "sub/b.txt");
            string folder = package.Served;
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            File.Copy(Path.Combine(folder, "package.txt"), Path.Combine(folder, CommonMethods.ManifestFileName));
            Assert.True(CommonMethods.VerifyFiles(Guid.Empty, folder));

            string b = Path.Combine(folder, "sub", "b.txt");
            string content = File.ReadAllText(b);
            File.WriteAllText(b, content.ToUpperInvariant());
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            File.WriteAllText(b, content + "!");
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            File.Delete(b);
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));
        }
    }
}

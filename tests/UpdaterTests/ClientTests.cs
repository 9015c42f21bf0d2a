namespace UpdaterTests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.Text;
    using System.Threading.Tasks;
    using ApplicationUpdate.Client;
    using Xunit;

    public class ClientTests
    {
        [Fact]
        public void KeyStoreRecordsAnUpdateFromStartToFinish()
        {
            // Fresh GUIDs keep this record apart from every other test, because
            // CommonMethods.KeyStore is shared.
            Guid application = Guid.NewGuid(), update = Guid.NewGuid();

            CommonMethods.KeyStore.StartUpdate(application, update, new byte[] { 1, 2, 3 });
            CommonMethods.KeyStore.SetUpdateInstallStage(application, UpdateInstallStage.DownloadComplete);
            Assert.Equal(UpdateInstallStage.DownloadComplete, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            // StartUpdate and stage changes alone never mark the update as installed; only
            // FinishUpdate does.
            Assert.Equal(Guid.Empty, CommonMethods.KeyStore.GetInstalledUpdate(application));

            CommonMethods.KeyStore.FinishUpdate(application);
            Assert.Equal(update, CommonMethods.KeyStore.GetInstalledUpdate(application));
            Assert.Equal(UpdateInstallStage.StageSuccess, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            // FormatInfoURL fills {0} with today's date as yyyy-MM-dd and {1} with the update
            // installed for the application.
            Assert.Equal(string.Format("i?idate={0:yyyy-MM-dd}&cuid={1}", DateTime.Now, update),
                CommonMethods.FormatInfoURL("i?idate={0}&cuid={1}", application));
        }

        [Fact]
        public void FreshInstallReadsAsFinished()
        {
            Guid application = Guid.NewGuid();
            // An application with no record reads as a finished stage with no update, so it is not
            // mistaken for an interrupted install.
            Assert.Equal(UpdateInstallStage.StageSuccess, CommonMethods.KeyStore.GetUpdateInstallStage(application));
            Assert.Equal(Guid.Empty, CommonMethods.KeyStore.GetInstalledUpdate(application));
        }

        [Fact]
        public void VerifyFilesChecksEveryListedFile()
        {
            var package = new TestPackage("20260101", "a.txt", "sub/b.txt");
            string folder = package.Served;
            // Without the manifest file in the folder, verification fails even though every data
            // file is present.
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            // The served package.txt doubles as the manifest, so the files match it exactly.
            File.Copy(Path.Combine(folder, "package.txt"), Path.Combine(folder, CommonMethods.ManifestFileName));
            Assert.True(CommonMethods.VerifyFiles(Guid.Empty, folder));

            string b = Path.Combine(folder, "sub", "b.txt");
            string content = File.ReadAllText(b);
            // Upper-casing keeps the length unchanged, so this fails only if the content itself is
            // checked.
            File.WriteAllText(b, content.ToUpperInvariant());
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            // One appended character changes the size as well as the content.
            File.WriteAllText(b, content + "!");
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));

            File.Delete(b);
            Assert.False(CommonMethods.VerifyFiles(Guid.Empty, folder));
        }

        [ServiceContract]
        public interface IProbeService
        {
            [OperationContract]
            void Ping();
        }

        [Fact]
        public void KeyServiceCallsCarryCredentialsOnlyOnceSet()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped again so that HttpListener
            // can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/KeyService.svc/";
            probe.Stop();
            var authorizations = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task server = Task.Run(() =>
            {
                // Challenges every call without credentials, answers the others.
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Stop() in the finally block makes GetContext throw, which ends this loop.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    string authorization = context.Request.Headers["Authorization"];
                    lock (authorizations) { authorizations.Add(authorization); }
                    if (authorization == null)
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"keys\"");
                    }
                    else
                    {
                        // An empty PingResponse in the default tempuri.org namespace is enough for
                        // a void operation.
                        byte[] body = Encoding.UTF8.GetBytes(
                            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><PingResponse xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            });
            try
            {
                using (var anonymous = new ChannelFactory<IProbeService>(new BasicHttpBinding(), url))
                {
                    Assert.ThrowsAny<Exception>(() => anonymous.CreateChannel().Ping());
                }
                // Exactly one request with no Authorization header: the anonymous call takes the
                // 401 and does not retry.
                Assert.Equal(new string[] { null }, authorizations);

                using (var loggedIn = new ChannelFactory<IProbeService>(new BasicHttpBinding(), url))
                {
                    // NetworkCredential is used here only to turn the plain password into a
                    // SecureString.
                    loggedIn.Endpoint.SetUserNameAndPassword("alice", new NetworkCredential(string.Empty, "s3cret").SecurePassword);
                    loggedIn.CreateChannel().Ping();
                }
                // Only the last request is checked, since the logged-in call may first go out bare
                // and be challenged. The expected header is "Basic " plus base64 of
                // "alice:s3cret".
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:s3cret")), authorizations[authorizations.Count - 1]);
            }
            finally
            {
                listener.Stop();
                // Waiting for the server keeps its loop from outliving the listener and the test.
                server.Wait();
            }
        }
    }
}

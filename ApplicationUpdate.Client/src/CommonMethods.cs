namespace ApplicationUpdate.Client
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using Microsoft.Win32;

    public static class CommonMethods
    {
        /// <summary>
        /// The file in a package's download folder that lists its files: the package descriptor,
        /// a version line then one "sha1 size relative-path" line a file.
        /// </summary>
        public const string ManifestFileName = "package.manifest";

        /// <summary>
        /// Fills {0} with the installed update's date and {1} with its id.
        /// </summary>
        public static string FormatInfoURL(string format, Guid applicationID)
        {
            return string.Format(format, KeyStore.GetInstallDate(applicationID), KeyStore.GetInstalledUpdate(applicationID));
        }

        public static void SetUserNameAndPassword(this ServiceEndpoint endpoint, string userName, SecureString password)
        {
            ClientCredentials credentials = endpoint.Behaviors.Find<ClientCredentials>();
            if (credentials == null)
            {
                credentials = new ClientCredentials();
                endpoint.Behaviors.Add(credentials);
            }
            credentials.UserName.UserName = userName;
            credentials.UserName.Password = new NetworkCredential(userName, password).Password;
            // A plain basicHttpBinding sends no credentials; from here on it sends them as HTTP Basic.
            BasicHttpBinding binding = endpoint.Binding as BasicHttpBinding;
            if (binding != null)
            {
                binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            }
        }

        /// <summary>
        /// True only when every file the folder's manifest lists is there with its size and SHA-1.
        /// </summary>
        public static bool VerifyFiles(Guid applicationID, string folder)
        {
            string manifest = Path.Combine(folder, ManifestFileName);
            if (!File.Exists(manifest))
            {
                return false;
            }
            string[] lines = File.ReadAllLines(manifest);
            using (SHA1 sha1 = SHA1.Create())
            {
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] fields = lines[i].Split(new[] { ' ' }, 3);
                    if (fields.Length < 3)
                    {
                        continue;
                    }
                    string path = Path.Combine(folder, fields[2]);
                    if (!File.Exists(path) || new FileInfo(path).Length != long.Parse(fields[1], CultureInfo.InvariantCulture))
                    {
                        return false;
                    }
                    using (FileStream stream = File.OpenRead(path))
                    {
                        string hash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty);
                        if (!string.Equals(hash, fields[0], StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The update records of each application, under SOFTWARE\AlvoVia\&lt;application id&gt;
        /// in the machine registry: the elevated process writes them and the updater reads them.
        /// </summary>
        public static class KeyStore
        {
            public static void StartUpdate(Guid applicationID, Guid updateID, byte[] keyBlob)
            {
                using (RegistryKey key = OpenKey(applicationID))
                {
                    key.SetValue("PendingUpdate", updateID.ToString());
                    key.SetValue("KeyBlob", keyBlob, RegistryValueKind.Binary);
                    key.Flush();
                }
            }

            public static void SetUpdateInstallStage(Guid applicationID, UpdateInstallStage stage)
            {
                using (RegistryKey key = OpenKey(applicationID))
                {
                    key.SetValue("InstallStage", stage.ToString());
                    key.Flush();
                }
            }

            /// <summary>
            /// The pending update becomes the installed one, finished today.
            /// </summary>
            public static void FinishUpdate(Guid applicationID)
            {
                using (RegistryKey key = OpenKey(applicationID))
                {
                    key.SetValue("InstalledUpdate", (string)key.GetValue("PendingUpdate", Guid.Empty.ToString()));
                    key.SetValue("InstallDate", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    key.SetValue("InstallStage", UpdateInstallStage.StageSuccess.ToString());
                    key.Flush();
                }
            }

            public static Guid GetInstalledUpdate(Guid applicationID)
            {
                return new Guid(ReadValue(applicationID, "InstalledUpdate", Guid.Empty.ToString()));
            }

            /// <summary>
            /// With nothing recorded the stage reads as finished.
            /// </summary>
            public static UpdateInstallStage GetUpdateInstallStage(Guid applicationID)
            {
                return (UpdateInstallStage)Enum.Parse(typeof(UpdateInstallStage), ReadValue(applicationID, "InstallStage", UpdateInstallStage.StageSuccess.ToString()));
            }

            internal static string GetInstallDate(Guid applicationID)
            {
                return ReadValue(applicationID, "InstallDate", string.Empty);
            }

            private static string ReadValue(Guid applicationID, string name, string defaultValue)
            {
                // Reading needs no write access, so the updater can read what the elevator wrote.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath(applicationID)))
                {
                    return key == null ? defaultValue : (string)key.GetValue(name, defaultValue);
                }
            }

            private static RegistryKey OpenKey(Guid applicationID)
            {
                return Registry.LocalMachine.CreateSubKey(KeyPath(applicationID));
            }

            private static string KeyPath(Guid applicationID)
            {
                return @"SOFTWARE\AlvoVia\" + applicationID.ToString();
            }
        }
    }
}

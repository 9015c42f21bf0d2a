namespace UpdaterTests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// A package the tests make: files in a served folder and the descriptor that lists them.
    /// </summary>
    public class TestPackage
    {
        public TestPackage(string version, params string[] files)
        {
            Root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));
            Served = Path.Combine(Root, "served");
            Output = Path.Combine(Root, "output");
            Directory.CreateDirectory(Served);
            Directory.CreateDirectory(Output);
            // The descriptor has the version on its first line, then one "sha1 length path" line
            // per file.
            var descriptor = new StringBuilder(version + "\n");
            foreach (string file in files)
            {
                // The content names both file and version, so every file and every version hashes
                // differently.
                byte[] content = Encoding.UTF8.GetBytes("content of " + file + " " + version);
                string path = Path.Combine(Served, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
                // For "a.txt" at version "1.0" the content is 20 bytes, giving "<40 hex digits> 20
                // a.txt".
                descriptor.AppendFormat("{0} {1} {2}\n", Sha1(content), content.Length, file);
                TotalBytes += (ulong)content.Length;
            }
            File.WriteAllText(Path.Combine(Served, "package.txt"), descriptor.ToString());
        }

        public string Root { get; private set; }
        public string Served { get; private set; }
        public string Output { get; private set; }
        public ulong TotalBytes { get; private set; }
        /// <summary>
        /// A file URI lets the package be fetched without running a server.
        /// </summary>
        public string Url { get { return new Uri(Path.Combine(Served, "package.txt")).AbsoluteUri; } }

        public static string Sha1(byte[] content)
        {
            using (var sha1 = SHA1.Create())
            {
                // The 20 hash bytes become 40 lowercase hex digits.
                return string.Concat(sha1.ComputeHash(content).Select(b => b.ToString("x2")));
            }
        }
    }
}

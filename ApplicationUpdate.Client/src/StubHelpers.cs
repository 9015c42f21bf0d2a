namespace ApplicationUpdate.Client
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Lets a program run from a temp copy: the stub copies the program and the files it needs
    /// into one temp folder, and the copy loads the rest from the install folder.
    /// </summary>
    public static class StubHelpers
    {
        private static string tempPath;
        private static string installPath;

        /// <summary>
        /// One new folder for each stub run, so files a running copy holds open are never
        /// overwritten by the next run.
        /// </summary>
        public static string GetTempPath()
        {
            if (tempPath == null)
            {
                tempPath = Path.Combine(Path.GetTempPath(), "ApplicationUpdate." + Path.GetRandomFileName());
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Copies a file the copy cannot run without; a missing file throws.
        /// </summary>
        public static string CopyReferenceFileForStub(string file)
        {
            string destFileName = Path.Combine(GetTempPath(), Path.GetFileName(file));
            File.Copy(file, destFileName, true);
            return destFileName;
        }

        /// <summary>
        /// Copies a file into the temp folder when the install folder has it; otherwise skips it.
        /// </summary>
        public static void CopyFileForStub(string file)
        {
            CopyFileForStub(file, Path.Combine(GetTempPath(), Path.GetFileName(file)));
        }

        public static void CopyFileForStub(string file, string destFileName)
        {
            if (File.Exists(file))
            {
                File.Copy(file, destFileName, true);
            }
        }

        /// <summary>
        /// Called first by a temp copy: the assemblies the stub did not copy load from the install
        /// folder, which is the current directory the copy inherits from the stub.
        /// </summary>
        public static void SetupStubbedApp()
        {
            installPath = Environment.CurrentDirectory;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromInstallFolder;
        }

        private static Assembly ResolveFromInstallFolder(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            foreach (string extension in new[] { ".dll", ".exe" })
            {
                string path = Path.Combine(installPath, name + extension);
                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
            }
            return null;
        }
    }
}

/*
 * Copies the file named by the first argument, an optional config file named by the second, and a
 * fixed set of support files through StubHelpers, then launches that file's copy from the
 * temporary folder.
 */
namespace UpdaterStub
{
    using ApplicationUpdate.Client;
    using System;
    using System.Diagnostics;
    using System.IO;

    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // The flag is matched anywhere in the raw command line.
            if (Environment.CommandLine.Contains("-set-working-directory"))
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            }
            string tempPath = StubHelpers.GetTempPath();
            string destFileName = StubHelpers.CopyReferenceFileForStub(args[0]);
            // args[1] must exist even when empty; an empty value only skips the config copy.
            if (!string.IsNullOrEmpty(args[1]))
            {
                StubHelpers.CopyFileForStub(args[1], destFileName + ".config");
            }
            StubHelpers.CopyFileForStub(Path.GetFileName(typeof(StubHelpers).Assembly.Location));
            StubHelpers.CopyFileForStub("patcher_lib.dll");
            StubHelpers.CopyFileForStub("patcher_lib.decode.dll");
            StubHelpers.CopyFileForStub("zlib1.dll");
            StubHelpers.CopyFileForStub("patcher_update.exe");
            // Only the file name of destFileName is kept, so the launched path always points into
            // the temporary folder.
            string fileName = Path.Combine(tempPath, Path.GetFileName(destFileName));
            Process.Start(fileName);
        }
    }
}

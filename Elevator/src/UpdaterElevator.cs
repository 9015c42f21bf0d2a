using ApplicationUpdate.Client;
using Solid.Patcher;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Threading;

namespace Elevator
{
    public class UpdaterElevator : MarshalByRefObject
    {
        private TraceSource logSource = new TraceSource("SolidState");

        /// <summary>
        /// A null lease never expires, so the served object stays reachable between calls for as
        /// long as the helper runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void StartUpdate(Guid applicationID, Guid updateID, byte[] keyBlob)
        {
            CommonMethods.KeyStore.StartUpdate(applicationID, updateID, keyBlob);
        }

        public Boolean Exit { get; set; }

        public void Stop()
        {
            Exit = true;
        }

        public void SetUpdateInstallStage(Guid applicationID, UpdateInstallStage updateInstallStage)
        {
            CommonMethods.KeyStore.SetUpdateInstallStage(applicationID, updateInstallStage);
        }

        /// <summary>
        /// Patcher is a MarshalByRefObject without a lifetime override, so a remote reader of this
        /// property gets a proxy under the default lease.
        /// </summary>
        public Patcher Patcher { get; private set; }

        public void InitializePatcher(String appCompactName, String appFriendlyName, String appRegistryPath, String globalSettingsURL)
        {
            // This must run before AddPackage, ProcessEvents and WaitForPreProcessLocation, which
            // use the objects it creates.
            Patcher = new Patcher(appCompactName, appFriendlyName, appRegistryPath, globalSettingsURL);

        PreProcessLocationAvailable = new ManualResetEvent(false);
            PatcherLog = new StringBuilder();
            Patcher.Log += new LogEventHandler(Patcher_Log);
            Patcher.StateChange += new StateChangeEventHandler(Patcher_StateChange);
            Patcher.PreProcess += new PreProcessEventHandler(Patcher_PreProcess);
            Patcher.PostProcess += new PostProcessEventHandler(Patcher_PostProcess);
            Patcher.Status += new StatusEventHandler(Patcher_Status);
            CurrentPatcherState = PatcherStates.Idle;
        }

        private void Patcher_Status(string packageName, int userHandle, PatcherStatus patcherStatus)
        {
            BytesRead = patcherStatus.BytesRead;
            TotalBytes = patcherStatus.TotalBytes;
        }

        public UInt64 BytesRead { get; private set; }

        public UInt64 TotalBytes { get; private set; }

        private void Patcher_PostProcess(String packageName, int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcess)
        {
            waitForProcess = BlockPostProcess;
        }

        private void Patcher_PreProcess(String packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcess)
        {
            // The path is stored before the event is set, so a thread released by the wait reads
            // it already filled in.
            PreProcessLocation = preProcess.DownloadPath;
            PreProcessLocationAvailable.Set();
            waitForProcess = BlockPreProcess;
            performCopy = true;
            performDelete = true;
        }

        private void Patcher_Log(int userHandle, string time, string message)
        {
            PatcherLog.AppendLine(string.Format("{0}: [{1}] {2}", this.GetType().Name, time, message));
            this.logSource.TraceEvent(TraceEventType.Information, 0, "{0}: [{1}] {2}", this.GetType().Name, time, message);

        }

        private void Patcher_StateChange(String packageName, int userHandle, PatcherStateChangeParam patcherStateChange)
        {
            CurrentPatcherState = patcherStateChange.NewState;
            Console.WriteLine(CurrentPatcherState);
        }

        public int WaitForPreProcessLocation(params WaitHandle[] otherHandles)
        {
            // Index 0 is always PreProcessLocationAvailable, so the caller's handles shift by one:
            // with two extra handles, a result of 2 means the second of them. WaitAny accepts at
            // most 64 handles in all.
            return WaitHandle.WaitAny(new WaitHandle[] { PreProcessLocationAvailable }.Concat(otherHandles).ToArray());
        }

        public void ProcessEvents()
        {
            Patcher.ProcessEvents();
        }

        public ManualResetEvent PreProcessLocationAvailable { get; set; }

        public String PreProcessLocation { get; set; }

        public StringBuilder PatcherLog { get; set; }

        public Boolean BlockPreProcess { get; set; }

        public Boolean BlockPostProcess { get; set; }

        public PatcherStates CurrentPatcherState { get; set; }

        public void AddPackage(String packageName, String packageURL, String outputPath)
        {
            Patcher.AddPackage(packageName, packageURL, outputPath);
        }

        public void FinishUpdate(Guid applicationID)
        {
            CommonMethods.KeyStore.FinishUpdate(applicationID);
        }

        public void WriteAllBytes(String path, Byte[] content)
        {

            File.WriteAllBytes(path, content);
        }

        public void DeleteFile(String path)
        {
            // Clearing the attributes lets Delete remove a read-only file. A missing path makes
            // SetAttributes throw FileNotFoundException, even though File.Delete alone would not.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        public void CheckFullyReady()
        {
        }
    }
}

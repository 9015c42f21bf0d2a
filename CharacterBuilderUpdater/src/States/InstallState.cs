using System;
using Solid.Patcher;
using ApplicationUpdate.Client;
using System.Threading;
using System.IO;
using System.Windows;

namespace CharacterBuilderUpdater.States
{
    public class InstallState : PatcherState
    {
        public InstallState()
        {
            this.Actions[StateCommands.StateEntered] = StateEntered;
            this.Actions[StateCommands.Cleanup] = Cleanup;

            // Launch stays off while files are being installed.
            this.AllowLaunch = false;
            this.GreetingText = CharacterBuilderUpdater.Properties.Resources.DDI_Greeting_Installing;
            this.InstructionText = CharacterBuilderUpdater.Properties.Resources.DDI_Instructions_Installing;
        }

        public void Cleanup(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new FailedState();
        }

        public bool FilesVerified { get; set; }

        /// <summary>
        /// Only a verified install reaches SuccessState. The cached EULA is written first, and a
        /// failed write is logged without blocking success.
        /// </summary>
        protected override void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
            if (FilesVerified)
            {
                if (UIData.EulaContent != null)
                {
                    try
                    {
                        const string EulaName = "ServiceAgreement.rtf";
                        if (File.Exists(EulaName))
                        {
                            // Clearing the attributes lets a read-only copy already on disk be
                            // overwritten.
                            File.SetAttributes(EulaName, FileAttributes.Normal);
                        }
                        UIData.Elevator.WriteAllBytes(EulaName, UIData.EulaContent);
                    }
                    catch (Exception e)
                    {
                        UIData.LogError(7, "Error while overwriting ServiceAgreement.rtf: {0}", e);
                    }
                }
                owner.CurrentState = new SuccessState();
            }
            else
            {
                owner.CurrentState = new FailedState()
                {
                    InstructionText = "Files did not verify correctly."
                };
            }
        }

        protected override BackgroundTask CreateTask(IHasCurrentState owner, object commandParameter)
        {
            // This holds the patcher at preprocessing until DoTask has verified the files. The
            // hold is released only after a successful check.
            UIData.Elevator.BlockPreProcess = true;
            var task = base.CreateTask(owner, commandParameter);
            // Progress is shown as indeterminate.
            task.IsIndeterminate = true;
            return task;
        }

        protected override void DoTask(IProgressContext progressContext)
        {
            // TaskComplete ends the background poll once the copy is done and saved.
            IAsyncResult result = this.ProcessMessagesInBackground(progressContext, PatcherStates.TaskComplete);
            // Wait for the patcher to get into PreProcessor, where the preprocess folder name is known
            while ((UIData.Elevator.PreProcessLocation == null) && !result.IsCompleted)
            {
                Thread.Sleep(100);
            }
            // Verify the files in the folder with the files in the manifest
            if (CommonMethods.VerifyFiles(UIData.ApplicationID, UIData.Elevator.PreProcessLocation ?? (Properties.Settings.Default.PackageName + "_p")))
            {
                // The check used PreProcessLocation, or the package name with "_p" appended if the
                // poll ended before the location was known.
                this.FilesVerified = true;
                UIData.Elevator.BlockPreProcess = false;
                // After the hold is released, this waits for the patcher so Finish is sent only
                // once installing is done, and rethrows a failed poll. If verification fails, the
                // hold stays set and the task returns without waiting.
                result.AsyncWaitHandle.WaitOne();
                ((Action<IProgressContext, PatcherStates[]>)result.AsyncState).EndInvoke(result);
            }
        }
    }
}

/*
 * Runs the install phase. BlockPreProcess is set before the task exists. The patcher is then
 * polled in the background until the elevator reports a pre-process location or polling stops, and
 * the files there are verified. Only after a successful check is the block lifted and the task
 * waits for polling to end. TaskFinished writes the accepted license bytes to the elevator and
 * moves to SuccessState, or moves to FailedState when verification failed. On a failed check,
 * DoTask returns without waiting and BlockPreProcess stays set.
 */
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using ApplicationUpdate.Client;
using CharacterBuilderUpdater.Properties;
using Solid.Patcher;

namespace CharacterBuilderUpdater.States
{
    public class InstallState : PatcherState, IHandleMessages
    {
        public InstallState()
            : base()
        {
            this.Actions[StateCommands.StateEntered] = StateEntered;
            this.Actions[StateCommands.Cleanup] = Cleanup;
            
            // Overrides the true value set by BaseState, so AllowLaunch reads false in this state.
            this.AllowLaunch = false;
            GreetingText = Resources.DDI_Greeting_Installing;
            InstructionText = Resources.DDI_Instructions_Installing;
        }

        public void Cleanup(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new FailedState();
        }

        public bool FilesVerified { get; set; }

        protected override void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
            // FilesVerified is set only in DoTask after VerifyFiles succeeds, so it is false
            // whenever verification failed.
            if (FilesVerified)
            {
                // Store our downloaded (agreed to) EULA in the emulated filesystem.
                if (UIData.EulaContent != null)
                {
                    UIData.Elevator.WriteAllBytes("ServiceAgreement.rtf", UIData.EulaContent);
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
            // Set before the base creates the task, so the flag is already in place when polling
            // starts.
            UIData.Elevator.BlockPreProcess = true;
            var task = base.CreateTask(owner, commandParameter);
            task.IsIndeterminate = true;
            return task;
        }

        protected override void DoTask(IProgressContext progressContext)
        {
            var result = ProcessMessagesInBackground(progressContext, PatcherStates.UpToDate);

            // Checks every 100 ms until the elevator reports a pre-process location or the polling
            // loop has ended, for example on Error or WaitForPreProcess.
            while (UIData.Elevator.PreProcessLocation == null && !result.IsCompleted)
            {
                Thread.Sleep(100);
            }

            // Falls back to a fixed relative folder when polling ended before any location was
            // reported.
            if (CommonMethods.VerifyFiles(UIData.ApplicationID, UIData.Elevator.PreProcessLocation ?? @"CharBuilderFull_p"))
            {
                FilesVerified = true;
                UIData.Elevator.BlockPreProcess = false;
                // Waits for polling to reach UpToDate or another stop state before the task
                // reports completion, and rethrows a failed poll.
                result.AsyncWaitHandle.WaitOne();
                ((System.Action<IProgressContext, PatcherStates[]>)result.AsyncState).EndInvoke(result);
            }

        }
    }
}

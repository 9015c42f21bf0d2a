using System;
using System.Linq;
using Solid.Patcher;
using ApplicationUpdate.Client;
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public abstract class PatcherState : ThreadedTaskState
    {
        public static Patcher Patcher
        {
            get { return UIData.Elevator.Patcher; }
        }

        /// <summary>
        /// The shared patcher is set up once per process, the first time any patcher state is
        /// touched. All patcher states reach it through the elevator.
        /// </summary>
        static PatcherState()
        {
            UIData.Elevator.InitializePatcher(Settings.Default.PackageName, "Character Builder", "SOFTWARE\\AlvoVia\\" + UIData.ApplicationID, "");
        }

        private static void Patcher_PreProcess(string packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcess)
        {
            waitForProcess = true;
            performCopy = false;
            performDelete = false;
        }

        public PatcherState()
        {
            // Exit removes the package and marks the patcher Invalid, which no poll stops on. This
            // pairs with the AddPackage call made on entry.
            Actions[StateCommands.StateExited] = (owner, commandParameter) => DetachFromPatcher();
        }

        protected override void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            // The package is added before the task starts so the task finds it registered.
            this.AttachToPatcher();
            base.StateEntered(owner, commandParameter);
        }

        protected virtual void AttachToPatcher()
        {
            UIData.Elevator.AddPackage(Settings.Default.PackageName, Settings.Default.PackageURL, Environment.CurrentDirectory);
        }

        protected virtual void DetachFromPatcher()
        {
            Patcher.RemovePackage(Settings.Default.PackageName);
            UIData.Elevator.CurrentPatcherState = PatcherStates.Invalid;
        }

        /// <summary>
        /// Polls every 250 ms until the patcher reaches Idle, Failed, AllTasksComplete,
        /// TaskComplete or one of stopStates. Progress is BytesRead over TotalBytes as a
        /// percentage; for example, 300 of 1200 bytes gives 25.
        /// </summary>
        protected void ProcessMessages(IProgressContext progressContext, params PatcherStates[] stopStates)
        {
            PatcherStates state = PatcherStates.Invalid;
            do
            {
                // Have the elevator process any pending messages for this thread
                UIData.Elevator.ProcessEvents();

                // Wait for a bit, then determine the current state of the patcher
                ulong totalBytes = UIData.Elevator.TotalBytes;
                var value = totalBytes == 0 ? 0f : (float)UIData.Elevator.BytesRead / totalBytes;
                progressContext.Progress = 100 * value;
                System.Threading.Thread.Sleep(250);
                state = UIData.Elevator.CurrentPatcherState;
            } while ((state != PatcherStates.Idle) && (state != PatcherStates.Failed) && (state != PatcherStates.AllTasksComplete) && (state != PatcherStates.TaskComplete) && !stopStates.Contains(state));
        }
        /// <summary>
        /// Runs the same polling loop on a delegate's thread-pool thread. The caller can keep
        /// working and wait on the returned result; its AsyncState is the delegate, whose
        /// EndInvoke rethrows what polling threw.
        /// </summary>
        protected IAsyncResult ProcessMessagesInBackground(IProgressContext progressContext, params PatcherStates[] stopStates)
        {
            Action<IProgressContext, PatcherStates[]> action = new Action<IProgressContext, PatcherStates[]>(ProcessMessages);
            return action.BeginInvoke(progressContext, stopStates, null, action);
        }
    }
}

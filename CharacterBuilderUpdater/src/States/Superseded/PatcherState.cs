/*
 * Base for states that drive the patcher through the elevator. The static constructor initializes
 * the patcher the first time PatcherState is used. Entering a state adds the package and then
 * starts the threaded task. Leaving it removes the package and resets the elevator's patcher state
 * to None. ProcessMessages is the shared polling loop: it pumps elevator events, publishes byte
 * progress and stops at a stop state. ProcessMessagesInBackground runs that loop on a pool thread.
 */
using System;
using System.IO;
using System.Linq;
using CharacterBuilderUpdater.Properties;
using Solid.Patcher;
using System.Threading;

namespace CharacterBuilderUpdater.States
{
    public abstract class PatcherState : ThreadedTaskState
    {
        public static Patcher Patcher
        {
            get
            {
                return UIData.Elevator.Patcher;
            }
        }

        static PatcherState()
        {
            // Reading UIData.Elevator here can start the elevator process, so the first use of a
            // patcher state may block until the elevator answers.
            UIData.Elevator.InitializePatcher(Settings.Default.PackageName,
                    "Character Builder",
                    "SOFTWARE\\AlvoVia\\2a1ddbc4-4503-4392-9548-d0010d1ba9b1",
                    "");
        }

        private static void Patcher_PreProcess(string packageName, 
                                               int userHandle, 
                                               out bool waitForProcess,
                                               out bool performCopy,
                                               out bool performDelete,
                                               PatcherPreProcessParam preProcess)
        {
            waitForProcess = true;
            performCopy = false;
            performDelete = false;
        }

        public PatcherState()
        {
            // The handler ignores both of its arguments and always detaches.
            this.Actions[StateCommands.StateExited] = (e,w) => DetachFromPatcher();
        }
        
        protected override void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            AttachToPatcher();
            // The package is added before the base creates and starts the task, so polling works
            // against a registered package.
            base.StateEntered(owner, commandParameter);
        }

        protected virtual void AttachToPatcher()
        {
            // Combining the working directory with an empty string yields the working directory
            // itself.
            UIData.Elevator.AddPackage(Settings.Default.PackageName, Settings.Default.PackageURL, Path.Combine(Environment.CurrentDirectory, ""));
        }

        protected virtual void DetachFromPatcher()
        {
            Patcher.RemovePackage(Settings.Default.PackageName);
            UIData.Elevator.CurrentPatcherState = PatcherStates.None;
        }

        protected void ProcessMessages(IProgressContext progressContext, params PatcherStates[] stopStates)
        {
            PatcherStates status;
            do
            {
                UIData.Elevator.ProcessEvents();
                // Float division avoids integer truncation. Example: 2,500,000 of 10,000,000 bytes
                // gives 0.25, published as 25. Before the total is known, progress is 0.
                ulong totalBytes = UIData.Elevator.TotalBytes;
                float percentComplete = totalBytes == 0 ? 0f : ((float)UIData.Elevator.BytesRead / (float)totalBytes);
                progressContext.Progress = percentComplete * 100.0f;
                Thread.Sleep(250);
                // Status is read after the sleep, so the loop body always runs at least once and
                // each pass waits 250 ms. The four fixed states below stop the loop in addition to
                // the caller's list.
                status = UIData.Elevator.CurrentPatcherState;
            } while (status != Solid.Patcher.PatcherStates.Error && 
                     status != Solid.Patcher.PatcherStates.UpToDate &&
                     status != Solid.Patcher.PatcherStates.Complete &&
                     status != Solid.Patcher.PatcherStates.WaitForPreProcess &&
                     !stopStates.Contains(status));
        }

        /// <summary>
        /// Runs ProcessMessages on a thread-pool thread through the delegate's BeginInvoke. The
        /// returned result completes when polling stops; its AsyncState is the delegate, whose
        /// EndInvoke rethrows what polling threw.
        /// </summary>
        protected IAsyncResult ProcessMessagesInBackground(IProgressContext progressContext, params PatcherStates[] stopStates)
        {
            Action<IProgressContext, PatcherStates[]> processMessages = ProcessMessages;
            IAsyncResult result = processMessages.BeginInvoke(progressContext, stopStates, null, processMessages);
            return result;
        }
    }
}

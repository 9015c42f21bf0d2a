/*
 * Drives the patcher download as a background task that polls until the patcher reaches
 * TaskComplete, PreProcess or one of the stop states that ProcessMessages always checks. When the
 * task finishes, the state moves to InstallState and records DownloadComplete as the install
 * stage. A Cleanup command moves to FailedState instead.
 */
using CharacterBuilderUpdater.Properties;
using Solid.Patcher;
using Elevator;
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public class DownloadState : PatcherState, IHandleMessages
    {
        public DownloadState()
            : base()
        {
            this.Actions[StateCommands.Cleanup] = Cleanup;

            GreetingText = Resources.DDI_Greeting_Downloading;
            InstructionText = Resources.DDI_Instructions_Downloading;
        }

        protected override void DoTask(IProgressContext progressContext)
        {
            ProcessMessages(progressContext, PatcherStates.TaskComplete, PatcherStates.PreProcess);
        }

        public void Cleanup(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new FailedState();
        }

        protected override void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
            // The state switches before the stage is recorded, so InstallState is already current
            // when the elevator call runs.
            owner.CurrentState = new InstallState();
            // Any recorded stage other than StageSuccess makes the next update check offer
            // ContinueUpdateState.
            UIData.Elevator.SetUpdateInstallStage(UIData.ApplicationID, UpdateInstallStage.DownloadComplete);
        }
    }
}

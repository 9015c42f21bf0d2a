/*
 * Asks the key service, without credentials, whether an update is available for the installed
 * update recorded in the key store, then routes on the answer. A true answer leads to
 * FoundUpdateState. A false answer leads to UpdateNotFoundState when the recorded install stage is
 * InstallComplete, and to ContinueUpdateState otherwise. Any error other than a protocol error,
 * whether raised while starting or finishing the call, leads to UpdateNotFoundState with a
 * server-unreachable message.
 */
using System;
using ApplicationUpdate.Client;
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class CheckingForUpdateState : KeyServiceState, IHandleMessages
    {
        public CheckingForUpdateState()
            : base(null, null)
        {
            GreetingText = Resources.DDI_Greeting_Checking_For_Update;
            InstructionText = Resources.DDI_Instructions_Checking_For_Update;
        }

        protected override IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            return Client.BeginIsUpdateAvailable(UIData.ApplicationID, CommonMethods.KeyStore.GetInstalledUpdate(UIData.ApplicationID), callback, null);
        }

        protected override void HandleError(IHasCurrentState owner)
        {
            // Just assume the connection died and skip the update.
            owner.CurrentState = new UpdateNotFoundState()
            {
                InstructionText = "The update server could not be accessed."
            };
        }

        protected override void ProcessTaskFinished(IHasCurrentState owner, object commandParameter)
        {
            // EndIsUpdateAvailable completes the call started in ProcessStartTask. If it throws,
            // DoWithErrorHandling in the base class catches the exception.
            bool updateAvailable = Client.EndIsUpdateAvailable(Task.Result);
            if (updateAvailable)
            {
                // Set on this state before the switch. The texts live in UIData, so the new state
                // shows them too.
                GreetingText = Resources.DDI_Greeting_Found_Update;
                InstructionText = Resources.DDI_Instructions_Found_Update;

                owner.CurrentState = new FoundUpdateState();
            }
            else
            {
                UpdateInstallStage updateInstallStage = CommonMethods.KeyStore.GetUpdateInstallStage(UIData.ApplicationID);
                if (updateInstallStage == UpdateInstallStage.InstallComplete)
                    owner.CurrentState = new UpdateNotFoundState();
                else
                    owner.CurrentState = new ContinueUpdateState();
            }
        }
    }
}

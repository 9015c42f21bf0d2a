/*
 * Asks the update service whether a newer update exists for the application and picks the next
 * state from the answer. ProcessStartTask sends the installed update ID with the request.
 * ProcessTaskFinished ends the call and moves the owner on, and HandleError sends the owner to
 * UpdateNotFoundState when the server cannot be reached.
 */
using System;
using System.ServiceModel;
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public class CheckingForUpdateState : KeyServiceState
    {
        public CheckingForUpdateState() :
            base(null, null)
        {
            GreetingText = Properties.Resources.DDI_Greeting_Checking_For_Update;
            InstructionText = Properties.Resources.DDI_Instructions_Checking_For_Update;
        }

        protected override IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            // Reads the update ID last recorded for this application in the local key store; it is
            // passed as the second argument of the availability request.
            Guid updateID = CommonMethods.KeyStore.GetInstalledUpdate(UIData.ApplicationID);

            return Client.BeginIsUpdateAvailable(UIData.ApplicationID, updateID, callback, null);
        }

        protected override void HandleError(IHasCurrentState owner)
        {
            owner.CurrentState = new UpdateNotFoundState() { InstructionText = "The update server could not be accessed." };
        }

        protected override void ProcessTaskFinished(IHasCurrentState owner, object commandParameter)
        {
            bool updateWasFound = Client.EndIsUpdateAvailable(Task.Result);

            if (updateWasFound)
            {
                GreetingText = Properties.Resources.DDI_Greeting_Found_Update;
                InstructionText = Properties.Resources.DDI_Instructions_Found_Update;
                owner.CurrentState = new FoundUpdateState();
            }
            else
            {
                // With no newer update, the stored install stage decides the next state: only
                // StageSuccess leads to UpdateNotFoundState, and any other stage goes to
                // ContinueUpdateState.
                UpdateInstallStage stage = CommonMethods.KeyStore.GetUpdateInstallStage(UIData.ApplicationID);
                if (stage == UpdateInstallStage.StageSuccess)
                {
                    owner.CurrentState = new UpdateNotFoundState();
                }
                else
                {
                    owner.CurrentState = new ContinueUpdateState();
                }
            }
        }
       
    }
}

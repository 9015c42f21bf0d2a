/*
 * Shown after an update fails. TryAgain starts over at CheckingForUpdateState, OK goes to
 * LaunchCharacterBuilder, and the instructions include the configured application name.
 */
using System.ServiceModel;

namespace CharacterBuilderUpdater.States
{
    public class FailedState : BaseState
    {
        public FailedState()
        {
            Actions[StateCommands.TryAgain] = TryAgain;

            Actions[StateCommands.OK] = LaunchCharacterBuilder;
            GreetingText = Properties.Resources.DDI_Greeting_Update_Failed;
            InstructionText = UIData.UpdateFailedInstructions;
            ErrorMessageText = Properties.Resources.DDI_Error_Message_Update_Failed;
        }

        public void TryAgain(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new CheckingForUpdateState();
        }
    }
}

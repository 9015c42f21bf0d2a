/*
 * Failure state for install and key service errors. It sets all three shared texts to the failure
 * messages. TryAgain restarts from CheckingForUpdateState, and OK launches the application and
 * quits. An object initializer can replace InstructionText, because it runs after these
 * constructor assignments.
 */
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class FailedState : BaseState, IHandleMessages
    {
        public FailedState()
            : base()
        {
            this.Actions[StateCommands.TryAgain] = TryAgain;
            this.Actions[StateCommands.OK] = LaunchCharacterBuilder;

            GreetingText = CharacterBuilderUpdater.Properties.Resources.DDI_Greeting_Update_Failed;
            InstructionText = CharacterBuilderUpdater.Properties.Resources.DDI_Instructions_Update_Failed;
            ErrorMessageText = CharacterBuilderUpdater.Properties.Resources.DDI_Error_Message_Update_Failed;
        }

        public void TryAgain(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new CheckingForUpdateState();
        }
    }
}

/*
 * Final state after a verified install. On entry it tells the elevator to finish the update for
 * this application, and OK launches the application and quits. It sets the greeting and
 * instruction texts but leaves any earlier ErrorMessageText in UIData.
 */
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class SuccessState : BaseState, IHandleMessages
    {
        public SuccessState()
            : base()
        {
            this.Actions[StateCommands.OK] = LaunchCharacterBuilder;
            this.Actions[StateCommands.StateEntered] = FinishUpdate;

            GreetingText = CharacterBuilderUpdater.Properties.Resources.DDI_Greeting_Update_Success;
            InstructionText = CharacterBuilderUpdater.Properties.Resources.DDI_Instructions_Update_Success;
        }

        private void FinishUpdate(IHasCurrentState owner, object commandParameter)
        {
            UIData.Elevator.FinishUpdate(UIData.ApplicationID);
        }
    }
}

/*
 * Shown after a successful update. Entering the state tells the elevated process to finish the
 * update, and OK goes to LaunchCharacterBuilder.
 */
using System.ServiceModel;

namespace CharacterBuilderUpdater.States
{
    public class SuccessState : BaseState
    {
        public SuccessState()
        {
            Actions[StateCommands.OK] = LaunchCharacterBuilder;
            Actions[StateCommands.StateEntered] = FinishUpdate;
            GreetingText = Properties.Resources.DDI_Greeting_Update_Success;
            InstructionText = UIData.UpdateSucceededInstructions;
        }

        private void FinishUpdate(IHasCurrentState owner, object commandParameter)
        {
            UIData.Elevator.FinishUpdate(UIData.ApplicationID);
        }
    }
}

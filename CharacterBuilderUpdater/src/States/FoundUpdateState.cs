/*
 * Handles Continue after an update has been found: it resets the shared greeting, instruction and
 * error texts, then moves to LoginState.
 */
using CharacterBuilderUpdater.Properties;
using Elevator;

namespace CharacterBuilderUpdater.States
{
    public class FoundUpdateState : BaseState, IHandleMessages
    {
        public FoundUpdateState()
        {
            Actions[StateCommands.Continue] = Login;
        }

        public void Login(IHasCurrentState owner, object commandParameter)
        {
            // Clear error messages from previous state.
            BaseState baseState = owner.CurrentState as BaseState;
            if (baseState != null)
            {
                baseState.GreetingText = Resources.DDI_Greeting_Found_Update;
                baseState.InstructionText = Resources.DDI_Instructions_Found_Update;
                baseState.ErrorMessageText = string.Empty;
            }

            // Reading UIData.Elevator starts and connects to the elevator process if none is held
            // yet, so this check can block until the elevator answers.
            if (UIData.Elevator != null)
            {
                owner.CurrentState = new LoginState();
            }
        }
    }
}

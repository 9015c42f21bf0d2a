/*
 * Lets the user retry after a rejected login: Continue resets the greeting and instruction texts
 * and returns to LoginState. Unlike FoundUpdateState, it does not touch ErrorMessageText, so the
 * failure message stays in the shared UI data.
 */
using System.Linq;
using CharacterBuilderUpdater.Properties;
using System.Security;

namespace CharacterBuilderUpdater.States
{
    public class LoginFailedState : BaseState, IHandleMessages
    {
        public LoginFailedState()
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
            }

            owner.CurrentState = new LoginState();
        }
    }
}

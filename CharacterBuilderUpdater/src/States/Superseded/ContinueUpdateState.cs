/*
 * Offers to resume an update whose recorded install stage is not InstallComplete. Continue resets
 * the shared greeting, instruction and error texts and goes to EulaState, so the license is shown
 * and accepted again before DownloadState runs.
 */
using System;
using System.Linq;
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class ContinueUpdateState : BaseState, IHandleMessages
    {
        public ContinueUpdateState()
            : base()
        {
            this.Actions[StateCommands.Continue] = ContinueUpdate;

            GreetingText = Resources.DDI_Greeting_Continue_Update;
            InstructionText = Resources.DDI_Instructions_Continue_Update;
        }

        public void ContinueUpdate(IHasCurrentState owner, object commandParameter)
        {
            // Clear error messages from previous state.
            BaseState baseState = owner.CurrentState as BaseState;
            if (baseState != null)
            {
                baseState.GreetingText = Resources.DDI_Greeting_Continue_Update;
                baseState.InstructionText = Resources.DDI_Instructions_Continue_Update;
                baseState.ErrorMessageText = String.Empty;
            }

            owner.CurrentState = new EulaState();
        }
    }
}

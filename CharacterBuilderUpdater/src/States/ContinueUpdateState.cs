/*
 * Offers to resume an update; the Continue command, wired in the constructor, moves the owner to
 * EulaState.
 */
using System;
using System.ServiceModel;

namespace CharacterBuilderUpdater.States
{
    public class ContinueUpdateState : BaseState
    {
        public ContinueUpdateState()
        {
            Actions[StateCommands.Continue] = ContinueUpdate;
            GreetingText = Properties.Resources.DDI_Greeting_Continue_Update;
            InstructionText = Properties.Resources.DDI_Instructions_Continue_Update;
        }

        public void ContinueUpdate(IHasCurrentState owner, object commandParameter)
        {
            // Sets the continue-update texts and clears any error on the state being left, before
            // EulaState replaces it; an owner whose state is not a BaseState skips this step.
            BaseState state = owner.CurrentState as BaseState;
            if (state != null)
            {
                state.GreetingText = Properties.Resources.DDI_Greeting_Continue_Update;
                state.InstructionText = Properties.Resources.DDI_Instructions_Continue_Update;
                state.ErrorMessageText = String.Empty;
            }
            
            owner.CurrentState = new EulaState();
        }
    }
}

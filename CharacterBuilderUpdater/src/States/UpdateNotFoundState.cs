/*
 * Shown when no newer update exists. OK goes to LaunchCharacterBuilder, and Repair moves to a new
 * RepairState through the shared GoToState handler.
 */
using System.ServiceModel;

namespace CharacterBuilderUpdater.States
{
    public class UpdateNotFoundState : BaseState
    {
        public UpdateNotFoundState()
        {
            Actions[StateCommands.OK] = LaunchCharacterBuilder;
            Actions[StateCommands.Repair] = CommonStateCommands.GoToState<RepairState>();
            GreetingText = Properties.Resources.DDI_Greeting_Update_Not_Found;
            InstructionText = Properties.Resources.DDI_Instructions_Update_Not_Found;
        }

    }
}

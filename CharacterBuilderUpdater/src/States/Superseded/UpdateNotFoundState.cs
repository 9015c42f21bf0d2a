/*
 * Shown when no update is needed or the update server could not be reached. OK launches the
 * application and quits.
 */
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class UpdateNotFoundState : BaseState, IHandleMessages
    {
        public UpdateNotFoundState()
            : base()
        {
            this.Actions[StateCommands.OK] = LaunchCharacterBuilder;

            GreetingText = Resources.DDI_Greeting_Update_Not_Found;
            InstructionText = Resources.DDI_Instructions_Update_Not_Found;
        }
    }
}

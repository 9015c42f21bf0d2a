/*
 * Reached when the key service call raises a protocol error. TryAgain restarts the check in a
 * fresh CheckingForUpdateState, and OK launches the application and quits, the same as LaunchCB.
 */
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class DownForMaintenanceState : BaseState, IHandleMessages
    {
        public DownForMaintenanceState()
            : base()
        {
            this.Actions[StateCommands.TryAgain] = TryAgain;
            this.Actions[StateCommands.OK] = LaunchCharacterBuilder;

            GreetingText = Resources.DDI_Greeting_Down_For_Maintenance;
            InstructionText = Resources.DDI_Instructions_Down_For_Maintenance;
        }

        public void TryAgain(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new CheckingForUpdateState();
        }
    }
}

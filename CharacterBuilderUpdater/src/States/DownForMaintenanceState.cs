/*
 * Shown while the service is down for maintenance. TryAgain restarts the update check at
 * CheckingForUpdateState, and OK goes to LaunchCharacterBuilder instead.
 */
using System.ServiceModel;

namespace CharacterBuilderUpdater.States
{
    public class DownForMaintenanceState : BaseState
    {
        public DownForMaintenanceState()
        {
            Actions[StateCommands.TryAgain] = TryAgain;

            Actions[StateCommands.OK] = LaunchCharacterBuilder;
            GreetingText = Properties.Resources.DDI_Greeting_Down_For_Maintenance;
            InstructionText = Properties.Resources.DDI_Instructions_Down_For_Maintenance;
        }

        public void TryAgain(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new CheckingForUpdateState();
        }

    }
}

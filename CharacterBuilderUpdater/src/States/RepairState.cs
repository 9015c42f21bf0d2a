/*
 * Troubleshooting state. Cancel returns to update checking. Continue removes the package's version
 * file, if it exists, and moves to EulaState.
 */
using System.IO;

namespace CharacterBuilderUpdater.States
{
    public class RepairState : BaseState
    {

        public RepairState()
        {
            Actions[StateCommands.Continue] = Continue;
            Actions[StateCommands.Cancel] = CommonStateCommands.GoToState<CheckingForUpdateState>();
            this.GreetingText = "Troubleshooting";
            this.InstructionText = "Read the following suggestions";
        }

        private void Continue(IHasCurrentState owner, object commandParameter)
        {
            // The path is relative to the current directory. For example, "Builder.zip" becomes
            // "Builder.version".
            string pkgVersion = Path.ChangeExtension(Properties.Settings.Default.PackageName, ".version");
            if (File.Exists(pkgVersion))
            {
                UIData.Elevator.DeleteFile(pkgVersion);
            }
            owner.CurrentState = new EulaState();
        }
    }
}

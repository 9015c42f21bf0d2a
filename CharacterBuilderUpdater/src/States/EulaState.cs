/*
 * Shows the license text held in UIData and waits for agreement. Agree moves to DownloadState and
 * records EulaAccepted as the install stage. EulaContent reads and writes the shared UIData field,
 * so the bytes set here are the ones InstallState later writes out.
 */
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class EulaState : BaseState, IHandleMessages
    {
        public EulaState()
            : base()
        {
            this.Actions[StateCommands.Agree] = Agree;

            GreetingText = Resources.DDI_Greeting_EULA;
            InstructionText = Resources.DDI_Instructions_EULA;
        }

        public byte[] EulaContent
        {
            get
            {
                return UIData.EulaContent;
            }
            set
            {
                UIData.EulaContent = value;
                this.OnPropertyChanged("EulaContent");
            }
        }

        public void Agree(IHasCurrentState owner, object commandParameter)
        {
            owner.CurrentState = new DownloadState();
            UIData.Elevator.SetUpdateInstallStage(UIData.ApplicationID, ApplicationUpdate.Client.UpdateInstallStage.EulaAccepted);
        }
    }
}

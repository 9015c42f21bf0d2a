/*
 * Fetches the current update's information from the key service using the user's credentials. It
 * hands the update ID and key blob to the elevated process to start installing, and on success
 * moves to EulaState. Service faults and security failures go through ReportFault, which logs
 * them, shows a localized message and moves to LoginFailedState.
 */
namespace CharacterBuilderUpdater.States
{
    using System;
    using System.Security;
    using System.ServiceModel;
    using System.ServiceModel.Security;

    public class DownloadKeyState : KeyServiceState
    {
        public DownloadKeyState(String userName, SecureString userPassword)
            :
                base(userName, userPassword)
        {
        }

        protected override IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            return this.Client.BeginGetCurrentUpdateInfo(UIData.ApplicationID, callback, null);
        }

        protected override void ProcessTaskFinished(IHasCurrentState owner, object commandParameter)
        {
            try
            {
                var updateInfo = this.Client.EndGetCurrentUpdateInfo(this.Task.Result);
                // StartUpdate runs in the elevated helper process, which UIData.Elevator starts on
                // first use.
                UIData.Elevator.StartUpdate(UIData.ApplicationID, updateInfo.UpdateID, updateInfo.KeyBlob);
                Properties.Settings.Default.Save();
                owner.CurrentState = new EulaState();
            }
            catch (FaultException fe)
            {
                ReportFault(owner, fe);
            }
            catch (MessageSecurityException mse)
            {
                // A security failure carries the service fault as its inner exception; without one,
                // the login itself was rejected.
                ReportFault(owner, mse.InnerException as FaultException);
            }
        }

        private static void ReportFault(IHasCurrentState owner, FaultException fault)
        {
            UIData.LogError(6, "{0} threw fault: {1}", owner.CurrentState, fault);
            // The first translation of the fault's reason becomes the resource key; when there is
            // no fault, the key falls back to LoginFault.
            String faultReason = fault != null ? fault.Reason.Translations[0].Text : "LoginFault";
            // For example, a reason of LoginFault looks up the resource DDI_Error_LoginFault.
            string localized = Properties.Resources.ResourceManager.GetString(String.Format("DDI_Error_{0}", faultReason));
            var baseState = owner.CurrentState as BaseState;
            if (baseState != null)
            {
                baseState.GreetingText = Properties.Resources.DDI_Greeting_Login_Failed;
                baseState.InstructionText = localized;
                baseState.ErrorMessageText = localized;
            }
            owner.CurrentState = new LoginFailedState();
        }
    }
}

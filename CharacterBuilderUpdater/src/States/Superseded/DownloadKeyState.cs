using System;
using System.Text;
using System.ServiceModel.Security;
using System.Security;
using System.ServiceModel;
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    /// <summary>
    /// Fetches the current update info with the user's credentials and hands the key to the helper
    /// to start the update.
    /// </summary>
    public class DownloadKeyState : KeyServiceState
    {
        public DownloadKeyState(string userName, SecureString userPassword)
            : base(userName, userPassword)
        {
        }

        protected override IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            return Client.BeginGetCurrentUpdateInfo(UIData.ApplicationID, callback, null);
        }

        protected override void ProcessTaskFinished(IHasCurrentState owner, object commandParameter)
        {
            try
            {
                var updateInfo = Client.EndGetCurrentUpdateInfo(Task.Result);
                UIData.Elevator.StartUpdate(UIData.ApplicationID, updateInfo.UpdateID, updateInfo.KeyBlob);
                // Saving happens only after the key has been accepted, so the user name entered at
                // login is persisted only on success.
                Settings.Default.Save();
                owner.CurrentState = new EulaState();
            }
            catch (FaultException fault)
            {
                ReportFault(owner, fault);
            }
            catch (MessageSecurityException e)
            {
                // Handle user/password exceptions here.
                FaultException fault = e.InnerException as FaultException;
                ReportFault(owner, fault);
            }
        }

        private static void ReportFault(IHasCurrentState owner, FaultException fault)
        {
            // The first reason translation selects the message. "DDI_Error_" plus the reason text
            // names the resource, so reason "X" looks up "DDI_Error_X". A missing resource makes
            // GetString return null. A security failure with no service fault is a rejected login.
            string faultText = fault != null ? fault.Reason.Translations[0].Text : "LoginFault";

            var errorMessage = Resources.ResourceManager.GetString(string.Format("DDI_Error_{0}", faultText));

            // Texts are set before switching. Through UIData they remain visible in
            // LoginFailedState.
            BaseState baseState = owner.CurrentState as BaseState;
            if (baseState != null)
            {
                baseState.GreetingText = CharacterBuilderUpdater.Properties.Resources.DDI_Greeting_Login_Failed;
                baseState.InstructionText = errorMessage;
                baseState.ErrorMessageText = errorMessage;
            }

            // send back to user login
            owner.CurrentState = new LoginFailedState();
        }
    }
}

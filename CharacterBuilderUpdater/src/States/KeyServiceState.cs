/*
 * Base for states whose background work calls the key service. On entry it builds a
 * KeyServiceClient, adding credentials only when both the user name and the password are set, and
 * then starts the task. Starting the call and handling its finish both run inside
 * DoWithErrorHandling. A ProtocolException moves the window to DownForMaintenanceState, with the
 * service address as the feedback link. Any other exception is logged and passed to HandleError,
 * which subclasses may override.
 */
using System;
using ApplicationUpdate.Client;
using CharacterBuilderUpdater.KeyService;
using System.ServiceModel;
using System.Security;

namespace CharacterBuilderUpdater.States
{
    public abstract class KeyServiceState : AsyncTaskState
    {
        private string userName;
        private SecureString userPassword;
        
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public SecureString UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        public KeyServiceClient Client { get; set; }

        public  KeyServiceState(string userName, SecureString userPassword)
        {
            this.UserName = userName;
            this.UserPassword = userPassword;
        }

        #region TaskState

        protected override void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            // The client must exist before the task starts, because the error handler reads its
            // endpoint address.
            this.Client = CreateKeyServiceClient();
            base.StateEntered(owner, commandParameter);
        }

        #endregion

        #region KeyServiceState

        protected void DoWithErrorHandling(IHasCurrentState owner, Action action)
        {
            try
            {
                action();
            }
            catch (ProtocolException)
            {
                owner.CurrentState = new DownForMaintenanceState() { UserFeedbackUri = this.Client.Endpoint.Address.Uri };
                UIData.LogError(4, "Protocol error: redirecting to {0}", Client.Endpoint.Address.Uri);
            }
            catch (Exception e)
            {
                UIData.LogError(5, "{0} threw exception: {1}", owner.CurrentState, e);
                HandleError(owner);
            }
        }

        /// <summary>
        /// By default any non-protocol error ends in FailedState.
        /// </summary>
        protected virtual void HandleError(IHasCurrentState owner)
        {
            owner.CurrentState = new FailedState();
        }

        protected abstract void ProcessTaskFinished(IHasCurrentState owner, object commandParameter);

        #endregion

        #region TaskState

        protected override void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
            base.TaskFinished(owner, commandParameter);
            DoWithErrorHandling(owner, () => ProcessTaskFinished(owner, commandParameter));
        }

        #endregion

        #region AsyncTaskState

        /// <summary>
        /// If starting throws, the error is handled, the window has already moved to another state,
        /// and null is returned as the result.
        /// </summary>
        protected override IAsyncResult StartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            IAsyncResult result = null;
            DoWithErrorHandling(progressContext.Owner, () => result = ProcessStartTask(callback, progressContext));
            return result;
        }

        protected abstract IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext);

        #endregion

        protected KeyServiceClient CreateKeyServiceClient()
        {
            var client = new KeyServiceClient();
            // Credentials are applied only when both values are non-null. Otherwise the client is
            // returned without them.
            if (this.UserName != null && this.UserPassword != null)
            {
                CommonMethods.SetUserNameAndPassword(client.Endpoint, this.UserName, this.UserPassword);
            }
            return client;
        }
    }
}

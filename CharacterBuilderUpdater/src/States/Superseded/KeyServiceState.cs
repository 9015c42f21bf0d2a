/*
 * Base for states that call the key service asynchronously. Entering the state builds a fresh
 * client, with credentials only when both name and password are set, and then starts the task. The
 * subclass's start and finish steps both run through DoWithErrorHandling. There, a
 * ProtocolException leads to DownForMaintenanceState, and any other exception goes to HandleError,
 * which moves to FailedState unless a subclass overrides it.
 */
using System;
using System.Security;
using CharacterBuilderUpdater.KeyService;
using System.ServiceModel;
using System.ServiceModel.Security;
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater.States
{
    public abstract class KeyServiceState : AsyncTaskState
    {
        string userName;
        SecureString userPassword;

        public KeyServiceState(string userName, SecureString userPassword)
        {
            this.UserName = userName;
            this.UserPassword = userPassword;
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public SecureString UserPassword
        {
            get
            {
                return userPassword;
            }
            set
            {
                userPassword = value;
            }
        }

        protected override void StateEntered(IHasCurrentState owner, object commandParameter)
        {
            // The client must exist before base.StateEntered creates and runs the task, because
            // ProcessStartTask calls into it.
            Client = CreateKeyServiceClient();

            base.StateEntered(owner, commandParameter);
        }

        protected void DoWithErrorHandling(IHasCurrentState owner, Action action)
        {
            try
            {
                action();
            }
            catch (ProtocolException)
            {
                // The endpoint address of the service becomes UserFeedbackUri, which is shared
                // through UIData.
                owner.CurrentState = new DownForMaintenanceState()
                {
                    UserFeedbackUri = this.Client.Endpoint.Address.Uri
                };
            }
            catch
            {
                HandleError(owner);
            }
        }

        public KeyServiceClient Client
        {
            get;
            set;
        }

        protected virtual void HandleError(IHasCurrentState owner)
        {
            owner.CurrentState = new FailedState();
        }

        protected abstract IAsyncResult ProcessStartTask(AsyncCallback callback, IProgressContext progressContext);
        protected abstract void ProcessTaskFinished(IHasCurrentState owner, object commandParameter);

        protected override void TaskFinished(IHasCurrentState owner, object commandParameter)
        {
            base.TaskFinished(owner, commandParameter);

            DoWithErrorHandling(owner, () => ProcessTaskFinished(owner, commandParameter));
        }

        protected override IAsyncResult StartTask(AsyncCallback callback, IProgressContext progressContext)
        {
            // If ProcessStartTask throws, the error handler has already switched state, and null
            // is returned to the task.
            IAsyncResult result = null;

            // The owner comes from the progress context, because StartTask receives no owner
            // argument.
            DoWithErrorHandling(progressContext.Owner, () => result = ProcessStartTask(callback, progressContext));

            return result;
        }
    
        protected KeyServiceClient CreateKeyServiceClient()
        {
            KeyServiceClient client = new KeyServiceClient();

            // Both values must be non-null. If either is missing, the client gets no user name or
            // password, which is how CheckingForUpdateState calls the service.
            if (this.UserName != null && this.UserPassword != null)
            {
                client.Endpoint.SetUserNameAndPassword(this.UserName, this.UserPassword);
            }

            return client;
        }
    }
}

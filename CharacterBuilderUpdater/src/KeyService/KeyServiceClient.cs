namespace CharacterBuilderUpdater.KeyService {
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The key service's contract: whether a newer update exists, and the current update's id and
    /// key for a logged-in user. Its binding and address are in the app's config.
    /// </summary>
    [ServiceContract(ConfigurationName="KeyService.IKeyService")]
    public interface IKeyService {

        /// <summary>
        /// The Action strings must match the service's. Each Begin/End pair forms one asynchronous
        /// operation.
        /// </summary>
        [OperationContract(AsyncPattern=true, Action="http://tempuri.org/IKeyService/IsUpdateAvailable", ReplyAction="http://tempuri.org/IKeyService/IsUpdateAvailableResponse")]
        IAsyncResult BeginIsUpdateAvailable(Guid applicationID, Guid installedUpdateID, AsyncCallback callback, object asyncState);

        bool EndIsUpdateAvailable(IAsyncResult result);

        /// <summary>
        /// A login failure arrives from EndGetCurrentUpdateInfo as a FaultException of LoginFault.
        /// </summary>
        [OperationContract(AsyncPattern=true, Action="http://tempuri.org/IKeyService/GetCurrentUpdateInfo", ReplyAction="http://tempuri.org/IKeyService/GetCurrentUpdateInfoResponse")]
        [FaultContract(typeof(LoginFault), Action="http://tempuri.org/IKeyService/GetCurrentUpdateInfoLoginFaultFault", Name="LoginFault", Namespace="http://schemas.datacontract.org/2004/07/ApplicationUpdate.ObjectModel")]
        IAsyncResult BeginGetCurrentUpdateInfo(Guid applicationID, AsyncCallback callback, object asyncState);

        UpdateInfo EndGetCurrentUpdateInfo(IAsyncResult result);
    }

    /// <summary>
    /// The parameterless constructor takes the one config endpoint for KeyService.IKeyService and
    /// throws if there is none or there are several.
    /// </summary>
    public class KeyServiceClient : ClientBase<IKeyService>, IKeyService {

        public KeyServiceClient() {
        }

        public IAsyncResult BeginIsUpdateAvailable(Guid applicationID, Guid installedUpdateID, AsyncCallback callback, object asyncState) {
            // The channel is created on first use, and each call passes straight through to it.
            return base.Channel.BeginIsUpdateAvailable(applicationID, installedUpdateID, callback, asyncState);
        }

        public bool EndIsUpdateAvailable(IAsyncResult result) {
            return base.Channel.EndIsUpdateAvailable(result);
        }

        public IAsyncResult BeginGetCurrentUpdateInfo(Guid applicationID, AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCurrentUpdateInfo(applicationID, callback, asyncState);
        }

        public UpdateInfo EndGetCurrentUpdateInfo(IAsyncResult result) {
            return base.Channel.EndGetCurrentUpdateInfo(result);
        }
    }
}

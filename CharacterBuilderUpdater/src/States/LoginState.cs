/*
 * Collects a user name and password and keeps NameAndPasswordOK current through change
 * notifications. On Continue it passes both values to DownloadKeyState. The name is stored in
 * application settings, which DownloadKeyState saves after a successful key download, so it is
 * kept for later runs. The password lives only in this state's SecureString field, and a Password
 * command that carries a SecureString replaces it.
 */
using System;
using System.Linq;
using CharacterBuilderUpdater.Properties;
using System.Security;

namespace CharacterBuilderUpdater.States
{
    public class LoginState : BaseState, IHandleMessages
    {
        /// <summary>
        /// Held only in this state object and passed on to DownloadKeyState, which gives it to the
        /// key service client.
        /// </summary>
        private SecureString userPassword;
        private bool nameAndPasswordOK;

        public LoginState()
        {
            Actions[StateCommands.Continue] = InstallUpdate;
            Actions[StateCommands.Password] = NewPassword;
        }

        public string UserName
        {
            get
            {
                return Settings.Default.UserName;
            }
            set
            {
                Settings.Default.UserName = value;
                // The name is revalidated before this property's own notification, so the
                // NameAndPasswordOK change is raised first.
                ValidateNameAndPassword();
                this.OnPropertyChanged("UserName");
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
                ValidateNameAndPassword();
                this.OnPropertyChanged("UserPassword");
            }
        }

        private void ValidateNameAndPassword()
        {
            // True only for a non-empty name together with a non-null, non-empty password. For
            // example, name "a" with no password yet gives false.
            this.NameAndPasswordOK = this.UserName.Length > 0 &&
                                     this.UserPassword != null && this.UserPassword.Length > 0;
        }

        public bool NameAndPasswordOK
        {
            get
            {
                return nameAndPasswordOK;
            }
            set
            {
                nameAndPasswordOK = value;
                this.OnPropertyChanged("NameAndPasswordOK");
            }
        }

        private void NewPassword(IHasCurrentState owner, object commandParameter)
        {
            // A parameter that is not a SecureString, including null, is ignored and leaves the
            // current password in place.
            var securePassword = commandParameter as SecureString;
            if (securePassword != null)
            {
                this.UserPassword = securePassword;
            }
        }

        public void InstallUpdate(IHasCurrentState owner, object commandParameter)
        {
            // Clear error messages from previous state.
            BaseState baseState = owner.CurrentState as BaseState;
            if (baseState != null)
            {
                baseState.GreetingText = Resources.DDI_Greeting_Found_Update;
                baseState.InstructionText = Resources.DDI_Instructions_Found_Update;
                baseState.ErrorMessageText = String.Empty;
            }

            // The settings-backed name and the current password object are passed as they stand.
            // The new state builds its key service client from them when it is entered.
            owner.CurrentState = new DownloadKeyState(UserName, UserPassword);
        }
    }
}

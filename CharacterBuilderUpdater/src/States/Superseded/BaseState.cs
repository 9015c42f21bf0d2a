/*
 * Base of the updater states. It keeps a table that maps command objects to handlers, and
 * HandleMessage runs the handler registered for a command. All text properties read and write
 * static UIData fields, so a value set on one state carries over to the next state instance. Each
 * state starts with LaunchCB and Quit handlers, and subclass constructors add entries to the table
 * or overwrite them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CharacterBuilderUpdater.Properties;

namespace CharacterBuilderUpdater.States
{
    public class BaseState : NotifyBase, IHandleMessages
    {
        private bool allowLaunch;

        public BaseState()
        {
            // Keyed by object, so any command value can serve as a key. A later assignment to the
            // same key replaces the earlier handler.
            Actions = new Dictionary<object, StateCommandHandler>();

            Actions[StateCommands.LaunchCB] = LaunchCharacterBuilder;
            Actions[StateCommands.Quit] = QuitApplication;

            // Set through the property so a change notification is raised. The getter still
            // reports false until the launch path exists on disk.
            AllowLaunch = true;
        }

        public Dictionary<object, StateCommandHandler> Actions
        {
            get;
            set;
        }

        // UI Properties

        public string WindowTitleText
        {
            get
            {
                return UIData.WindowTitleText;
            }
            set
            {
                UIData.WindowTitleText = value;
                this.OnPropertyChanged("WindowTitleText");
            }
        }

        public string GreetingText
        {
            get
            {
                return UIData.GreetingText;
            }
            set
            {
                UIData.GreetingText = value;
                this.OnPropertyChanged("GreetingText");
            }
        }

        public string InstructionText
        {
            get
            {
                return UIData.InstructionText;
            }
            set
            {
                UIData.InstructionText = value;
                this.OnPropertyChanged("InstructionText");
            }
        }

        public string ErrorMessageText
        {
            get
            {
                return UIData.ErrorMessageText;
            }
            set
            {
                UIData.ErrorMessageText = value;
                this.OnPropertyChanged("ErrorMessageText");
            }
        }

        public Uri UserFeedbackUri
        {
            get
            {
                return UIData.UserFeedbackUri;
            }
            set
            {
                UIData.UserFeedbackUri = value;
                this.OnPropertyChanged("UserFeedbackUri");
            }
        }

        public bool AllowLaunch
        {
            get
            {
                // Both conditions must hold. The file check runs on every read, so the value can
                // change without any notification being raised.
                return allowLaunch && File.Exists(Settings.Default.LaunchApplicationPath);
            }
            set
            {
                allowLaunch = value;
                this.OnPropertyChanged("AllowLaunch");
            }
        }

        // State Actions

        public void LaunchCharacterBuilder(IHasCurrentState owner, object commandParameter)
        {
            // Any failure to start the process is discarded. The finally block shuts the
            // application down whether or not the launch worked.
            try
            {
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = Settings.Default.LaunchApplicationPath;
                System.Diagnostics.Process.Start(psi);
            }
            catch { }
            finally
            {
                this.QuitApplication(owner, null);
            }
        }

        public void QuitApplication(IHasCurrentState owner, object commandParameter)
        {
            // Neither the owner nor the parameter is used. This shuts down the current WPF
            // application.
            Application.Current.Shutdown();
        }

        // IHandleMessages Members

        public virtual void HandleMessage(IHasCurrentState owner, object command, object commandParameter)
        {
            StateCommandHandler action;
            // A command with no handler in the table has no effect.
            if (Actions.TryGetValue(command, out action))
            {
                action(owner, commandParameter);
            }
        }
    }
}

/*
 * Base for each updater state. The Actions dictionary maps command keys to handlers, subclass
 * constructors add or replace entries in it, and HandleMessage runs the matching handler. The text
 * properties store their values in static UIData fields, so text set by one state still shows
 * after the next state takes over. Each setter raises PropertyChanged so bindings refresh.
 * Launching the Character Builder and quitting are available from every state unless a subclass
 * replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CharacterBuilderUpdater.Properties;
using ApplicationUpdate.Client;
using System.Windows;
using System.Diagnostics;

namespace CharacterBuilderUpdater.States
{
    public class BaseState : NotifyBase, IHandleMessages
    {
        public Dictionary<object, StateCommandHandler> Actions { get; set; }

        public BaseState()
        {
            Actions = new Dictionary<object, StateCommandHandler>();
            // Subclass constructors run after this one, so they can overwrite these entries by
            // key.
            Actions[StateCommands.LaunchCB] = LaunchCharacterBuilder;
            Actions[StateCommands.Quit] = QuitApplication;
            this.AllowLaunch = true;
        }

        public string WindowTitleText
        {
            get { return UIData.WindowTitleText; }
            set { UIData.WindowTitleText = value; OnPropertyChanged("WindowTitleText"); }
        }

        public string GreetingText
        {
            get { return UIData.GreetingText; }
            set { UIData.GreetingText = value; OnPropertyChanged("GreetingText"); }
        }

        public string InstructionText
        {
            get { return UIData.InstructionText; }
            set { UIData.InstructionText = value; OnPropertyChanged("InstructionText"); }
        }

        public string ErrorMessageText
        {
            get { return UIData.ErrorMessageText; }
            set { UIData.ErrorMessageText = value; OnPropertyChanged("ErrorMessageText"); }
        }

        public Uri UserFeedbackUri
        {
            get { return UIData.UserFeedbackUri; }
            set { UIData.UserFeedbackUri = value; OnPropertyChanged("UserFeedbackUri"); }
        }

        public string CBInfoUrl
        {
            // Adds idate and cuid placeholders to the configured info URL, then passes it with the
            // application ID to FormatInfoURL.
            get { return CommonMethods.FormatInfoURL(Settings.Default.InfoURL + "&idate={0}&cuid={1}", UIData.ApplicationID); }
        }

        private bool allowLaunch;
        public bool AllowLaunch
        {
            // Launch needs both the flag and the configured executable on disk. The file check
            // runs on every read, but PropertyChanged fires only when the flag is set.
            get { return allowLaunch && File.Exists(Settings.Default.LaunchApplicationPath); }
            set { allowLaunch = value; OnPropertyChanged("AllowLaunch"); }
        }

        /// <summary>
        /// The finally block quits the updater whether or not the launch worked. A failed launch is
        /// logged first.
        /// </summary>
        public void LaunchCharacterBuilder(IHasCurrentState owner, object commandParameter)
        {
            try
            {
                // Launch the CharacterBuilder
                Process.Start(new ProcessStartInfo()
                {
                    FileName = Settings.Default.LaunchApplicationPath
                });
            }
            catch (Exception e)
            {
                UIData.LogError(3, "Failed to launch the Character Builder: {0}", e);
            }
            finally
            {
                QuitApplication(owner, null);
            }
        }

        public void QuitApplication(IHasCurrentState owner, object commandParameter)
        {
            Application.Current.Shutdown();
        }

        #region IHandleMessages Members

        /// <summary>
        /// A command with no handler is ignored.
        /// </summary>
        public virtual void HandleMessage(IHasCurrentState owner, object command, object commandParameter)
        {
            StateCommandHandler handler;
            if (Actions.TryGetValue(command, out handler))
            {
                handler(owner, commandParameter);
            }
        }

        #endregion

    }
}

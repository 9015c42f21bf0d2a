/*
 * Hosts the updater's state machine in the main window. The CurrentState dependency property holds
 * an IHandleMessages state. Setting it sends StateExited to the old state and then StateEntered to
 * the new one. Button clicks and password edits are passed to the current state as commands.
 * Background tasks report back with a Finish message that carries the task. The window also fills
 * FlowDocuments with RTF downloaded from configured addresses, caches the EULA and patch-notes
 * bytes in UIData, and shows an embedded offline document when a download fails.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using ApplicationUpdate.Client;
using CharacterBuilderUpdater.Properties;
using CharacterBuilderUpdater.States;
using Solid.Patcher;
using System.Windows.Navigation;
using System.Windows.Documents;

namespace CharacterBuilderUpdater
{
    public partial class MainView : Window, IHasCurrentState
    {
        #region Dependency Properties

        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register(
            "CurrentState",
            typeof(IHandleMessages),
            typeof(MainView),
            new UIPropertyMetadata(null, CurrentStateChanged));

        public IHandleMessages CurrentState
        {
            get { return (IHandleMessages)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Exit runs before enter, so the old state can undo its setup before the new state starts
        /// its own work. When the new state is set from inside a handler, its StateEntered handler
        /// runs before that handler returns.
        /// </summary>
        private static void CurrentStateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IHandleMessages oldValue = e.OldValue as IHandleMessages;
            IHandleMessages newValue = e.NewValue as IHandleMessages;
            MainView view = sender as MainView;

            if (oldValue != null)
            {
                oldValue.HandleMessage(view, StateCommands.StateExited, null);
            }
            if (newValue != null)
            {
                newValue.HandleMessage(view, StateCommands.StateEntered, null);
            }
            // The problem link is shown only for these four state types. Any other state, or null,
            // collapses it.
            bool showProblem = (newValue is UpdateNotFoundState) ||
                               (newValue is DownForMaintenanceState) ||
                               (newValue is FoundUpdateState) ||
                               (newValue is ContinueUpdateState);
            view.ShowHavingProblemsLink = showProblem ? Visibility.Visible : Visibility.Collapsed;
            // Once enabled, the repair button stays enabled for every later state. It turns on the
            // first time an UpdateNotFoundState is entered, and nothing here turns it off.
            if (view.EnableRepairButton || (newValue is UpdateNotFoundState))
            {
                view.EnableRepairButton = true;
            }
        }
        public string LaunchText
        {
            get { return string.Format(Properties.Resources.DDI_Button_Launch_Character_Builder, Settings.Default.AppName); }
        }

        public static readonly DependencyProperty ShowHavingProblemsLinkProperty = DependencyProperty.Register(
            "ShowHavingProblemsLink",
            typeof(Visibility),
            typeof(MainView),
            new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility ShowHavingProblemsLink
        {
            get { return (Visibility)GetValue(ShowHavingProblemsLinkProperty); }
            set { SetValue(ShowHavingProblemsLinkProperty, value); }
        }

        public static readonly DependencyProperty EnableRepairButtonProperty = DependencyProperty.Register(
            "EnableRepairButton",
            typeof(bool),
            typeof(MainView),
            new UIPropertyMetadata(false));

        public bool EnableRepairButton
        {
            get { return (bool)GetValue(EnableRepairButtonProperty); }
            set { SetValue(EnableRepairButtonProperty, value); }
        }

        #endregion

        public MainView()
        {
            InitializeComponent();

            // Setting the property here runs CurrentStateChanged. The first state therefore gets
            // StateEntered during construction, before the splash closes.
            this.CurrentState = new CheckingForUpdateState();

            // Close the splash screen
            App.Current.CloseSplashScreen();
        }

        /// <summary>
        /// Each button names its command through CommandParameter. A sender that isn't a Button is
        /// ignored. BaseState ignores commands that have no entry in its Actions.
        /// </summary>
        private void SendMessageToState(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                this.CurrentState.HandleMessage(this, button.CommandParameter, null);
            }
        }

        #region IHasCurrentState Members

        public void ExecuteBackgroundTask(BackgroundTask task)
        {
            task.Owner = this;
            // The handler is declared first and assigned afterwards so the lambda can refer to
            // itself. It unsubscribes before sending Finish, so one run produces only one Finish
            // message from this subscription.
            Action taskFinishedAction = null;
            taskFinishedAction = () =>
            {
                task.TaskFinished -= taskFinishedAction;
                // The finished task goes along as the parameter of the Finish command.
                DispatcherHelpers.SendMessage(this, StateCommands.Finish, task);
            };
            task.TaskFinished += taskFinishedAction;
            try
            {
                task.ExecuteTask(this);
            }
            catch (Exception e)
            {
                // If a task throws while starting, the error is logged and the window moves to
                // UpdateNotFoundState instead of waiting for Finish.
                UIData.LogError(0, "{0} in {1} threw exception: {2}", task, this.CurrentState, e);
                this.CurrentState = new UpdateNotFoundState();
            }
        }

        #endregion

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                // The state receives the box's SecureString, not a plain string copy of the
                // password.
                DispatcherHelpers.SendMessage(this, StateCommands.Password, passwordBox.SecurePassword);
            }
        }

        private void Load_Repair_Rtf(object sender, RoutedEventArgs e)
        {
            LoadResourceRtfIntoFlowDocument(sender, Properties.Resources.Updater_Repair);
        }

        /// <summary>
        /// The advertisement is downloaded again on every load and is never cached. A null result
        /// from the download shows the offline resource instead.
        /// </summary>
        private void Load_Advertisement_Rtf(object sender, RoutedEventArgs e)
        {
            if (LoadWebRtfIntoFlowDocument(sender, Settings.Default.AD_URI) == null)
            {
                LoadResourceRtfIntoFlowDocument(sender, Properties.Resources.Updater_Offline);
            }
        }

        private void Load_EULA_Rtf(object sender, RoutedEventArgs e)
        {
            UIData.EulaContent = LoadCachedWebRtfDocument(sender, UIData.EulaContent, Settings.Default.EULA_URI);
        }

        /// <summary>
        /// Downloads only when no cached bytes are passed in, and returns the bytes so the caller
        /// can store them. For example, the first EULA load passes null, downloads, and stores the
        /// result in UIData.EulaContent. Later loads render from that cache. A failed download
        /// returns null, so the next load tries the web again.
        /// </summary>
        private static byte[] LoadCachedWebRtfDocument(object sender, byte[] bytes, string uri)
        {
            if (bytes == null)
            {
                bytes = LoadWebRtfIntoFlowDocument(sender, uri);
            }
            if (bytes != null)
            {
                LoadRtfDocument(sender as FlowDocument, bytes);
            }
            else
            {
                LoadResourceRtfIntoFlowDocument(sender, Properties.Resources.Updater_Offline);
            }
            return bytes;
        }

        private void Load_Patch_Notes_Rtf(object sender, RoutedEventArgs e)
        {
            UIData.PatchNotesContent = LoadCachedWebRtfDocument(sender, UIData.PatchNotesContent, Settings.Default.PatchNotes_URI);
        }

        /// <summary>
        /// ASCIIEncoding turns any character outside 7-bit ASCII into '?', so the embedded RTF must
        /// keep to ASCII. Errors are logged and give null, and so does a sender that isn't a
        /// FlowDocument.
        /// </summary>
        private static byte[] LoadResourceRtfIntoFlowDocument(object sender, string resourceRTF)
        {
            try
            {
                FlowDocument doc = sender as FlowDocument;
                if (doc != null)
                {
                    var encoding = new ASCIIEncoding();
                    var bytes = encoding.GetBytes(resourceRTF);
                    LoadRtfDocument(doc, bytes);
                    return bytes;
                }
            }
            catch (Exception e)
            {
                UIData.LogError(1, "Error loading resource {0}: {1}", resourceRTF, e);
            }
            return null;
        }

        /// <summary>
        /// A network or RTF parse failure is logged and returns null, and callers treat null as
        /// offline. A sender that isn't a FlowDocument also gives null, without a download.
        /// </summary>
        private static byte[] LoadWebRtfIntoFlowDocument(object sender, string filePath)
        {
            try
            {
                FlowDocument doc = sender as FlowDocument;
                if (doc != null)
                {
                    using (var webClient = new WebClient())
                    {
                        var bytes = webClient.DownloadData(filePath);
                        LoadRtfDocument(doc, bytes);
                        return bytes;
                    }
                }
            }
            catch (Exception e)
            {
                UIData.LogError(2, "Error loading file {0}: {1}", filePath, e);
            }
            return null;
        }

        private static void LoadRtfDocument(FlowDocument fd, byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                // The range runs from the document's start to its end, so loading replaces all
                // existing content.
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
                range.Load(stream, DataFormats.Rtf);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Any click on this link switches to RepairState, whatever the current state is.
            CurrentState = new RepairState();
        }

        private void Frame_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Marking the failure handled stops the frame's failed navigation from raising an
            // exception.
            e.Handled = true;
        }
    }
}

/*
 * Holds application-wide values for the updater screens, error logging and the elevated helper
 * process. Elevator starts that process on first access and waits until its remoting object
 * answers. When the process exits, the cached reference is cleared so the next access starts it
 * again. StopElevator stops the helper and releases the mutex taken at start.
 */
using System;
using System.Security;
using System.Diagnostics;
using Elevator;
using System.Threading;

namespace CharacterBuilderUpdater.States
{
    public static class UIData
    {
        public static String WindowTitleText = Properties.Resources.DDI_Window_Title_Default;

        public static String GreetingText = String.Empty;

        public static String InstructionText = String.Empty;

        public static byte[] EulaContent = null;

        public static byte[] PatchNotesContent = null;

        public static String ErrorMessageText = String.Empty;

        public static Uri UserFeedbackUri;

        public static Guid ApplicationID = Properties.Settings.Default.ApplicationID;

        public static readonly TraceSource Errors = new TraceSource("Errors");

        public static string UpdateFailedInstructions
        {
            get
            {
                return string.Format(Properties.Resources.DDI_Instructions_Update_Failed, Properties.Settings.Default.AppName);
            }
        }

        public static string UpdateSucceededInstructions
        {
            get
            {
                return string.Format(Properties.Resources.DDI_Instructions_Update_Success, Properties.Settings.Default.AppName);
            }
        }

        public static void LogError(int id, string format, params object[] args)
        {
            // Every entry is written with event ID 1026 and prefixed with the application ID; the
            // flush writes it out before the method returns.
            Errors.TraceEvent(TraceEventType.Error, 
                1026, 
                ApplicationID.ToString() + ": " + format, args);
            Errors.Flush();
        }

        private  static UpdaterElevator elevator;
        private static Mutex elevatorMutex;

        public static UpdaterElevator Elevator
        {
            get
            {
                if (elevator == null)
                {
                    elevator = StartElevator();
                }

                return elevator;
            }
        }

        private static UpdaterElevator StartElevator()
        {
            // The mutex is created owned by this thread and is held until StopElevator releases
            // it.
            elevatorMutex = new Mutex(true, "alvivik_builder_mutex");
            ProcessStartInfo info = new ProcessStartInfo("CharacterBuilderUpdater.exe");
            // Runs CharacterBuilderUpdater.exe again, passing the elevator executable, its config
            // file and the application ID as arguments.
            info.Arguments = "elevator.exe Elevator.config "+ApplicationID.ToString();
            Process process = Process.Start(info);
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(process_Exited);
            // Polls every 100 ms until the ipc endpoint yields an object whose CheckFullyReady
            // call succeeds. Any exception, such as one raised while the helper is not yet
            // listening, means wait and retry.
            while (true)
            {
                try
                {
                    UpdaterElevator e = Activator.GetObject(typeof(UpdaterElevator), "ipc://alvivik_channel/WizardsElevatedProcessor") as UpdaterElevator;
                    e.CheckFullyReady();
                    return e;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static void process_Exited(object sender, EventArgs e)
        {
            // Clearing the cache makes the next Elevator access start a new helper process.
            elevator = null;
        }

        public static void StopElevator()
        {
            UpdaterElevator running = elevator;
            // The field is copied first because process_Exited can null it from another thread;
            // nothing happens if no helper was started.
            if (running != null)
            {
                running.Stop();
                elevatorMutex.ReleaseMutex();
                elevatorMutex.Close();
                elevator = null;
                elevatorMutex = null;
            }
        }
    }
}

/*
 * Process-wide shared data for the updater UI: the text fields that states read and write, the
 * application ID parsed from resources, and the remote elevator object. The Elevator getter starts
 * the elevator on first use, and StopElevator stops it and releases the mutex opened at start.
 */
using System;
using CharacterBuilderUpdater.Properties;
using Elevator;
using ApplicationUpdate.Client;
using System.Diagnostics;
using System.Threading;

namespace CharacterBuilderUpdater.States
{
    public static class UIData
    {
        public static string WindowTitleText = CharacterBuilderUpdater.Properties.Resources.DDI_Window_Title_Default;
        public static string GreetingText = string.Empty;
        public static string InstructionText = string.Empty;
        public static byte[] EulaContent = null;
        public static string ErrorMessageText = string.Empty;
        public static Uri UserFeedbackUri;

        /// <summary>
        /// Parsed when UIData is first used. A resource value that is not a GUID makes the type
        /// initializer throw.
        /// </summary>
        public static Guid ApplicationID = new Guid(Resources.DDI_Application_GUID);

        static UpdaterElevator elevator;
        static Mutex elevatorMutex;
        
        public static UpdaterElevator Elevator
        {
            get
            {
                // process_Exited clears the field, so the first read after the elevator process
                // exits starts a new one.
                if (elevator == null)
                {
                    elevator = StartElevator();
                }
                return elevator;
            }
        }

        private static UpdaterElevator StartElevator()
        {
            // Requests initial ownership of the named mutex. StopElevator later releases and
            // closes it.
            elevatorMutex = new Mutex(true, "alvivik_builder_mutex");
            ProcessStartInfo psi = new ProcessStartInfo("CharacterBuilderUpdater.exe");            
            psi.Arguments = "elevator.exe \"\"";
            Process p = Process.Start(psi);
            p.EnableRaisingEvents = true;
            p.Exited += new EventHandler(process_Exited);
            // Retries every 100 ms with no limit until the remoting proxy answers CheckFullyReady.
            // A null cast or any call failure only leads to a sleep and another attempt.
            do
            {
                try
                {
                    UpdaterElevator e = Activator.GetObject(
                        typeof(UpdaterElevator),
                            "ipc://alvivik_channel/JalviBex") as UpdaterElevator;
                    e.CheckFullyReady();
                    return e;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            } while (true);
        }

        private static void process_Exited(object sender, EventArgs e)
        {
            elevator = null;
        }

        public static void StopElevator()
        {
            // Copied to a local so that process_Exited clearing the field cannot null it between
            // the check and the Stop call.
            UpdaterElevator running = elevator;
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

using System;
using System.Collections;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;

namespace Elevator
{
    public class ProgramRunner
    {
        public static void Run()
        {
            Hashtable channelProperties = new Hashtable();
            channelProperties["portName"] = "alvivik_channel";
            // Only the user the elevator runs for may call it: other local accounts are refused.
            channelProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
            ChannelServices.RegisterChannel(new IpcChannel(channelProperties, null, null), false);
            //Server side:
            UpdaterElevator elevator = new UpdaterElevator();
            bool createdNew;
            // Opened without ownership. createdNew is true only when no other process has this
            // mutex open, and then the loop ends only on Stop.
            Mutex singleInstance = new Mutex(false, "alvivik_builder_mutex", out createdNew);
           
            RemotingServices.Marshal(elevator, "WizardsElevatedProcessor");
            // Set to true only when WaitOne(0) acquires the mutex, so the finally block releases
            // it only in that case.
            bool ownsMutex = false;

            try
            {
                // Serve until Stop(); where the updater holds the mutex, also until it lets go.
                while (!elevator.Exit && (createdNew || !(ownsMutex = singleInstance.WaitOne(0))))
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }catch (Exception e)
            {
                Trace.TraceError("The elevator stopped serving: {0}", e);
            }finally
            {
                RemotingServices.Disconnect(elevator);
                if (ownsMutex)
                {
                    singleInstance.ReleaseMutex();
                }
                singleInstance.Close();
            }
        }
    }

}

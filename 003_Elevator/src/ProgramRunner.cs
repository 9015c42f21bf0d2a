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
            ChannelServices.RegisterChannel(new IpcChannel("alvivik_channel"), false);
            //Server side:
            UpdaterElevator NewInstance = new UpdaterElevator();
            bool createdNew;
            Mutex singleInstance = new Mutex(false, "alvivik_builder_mutex", out createdNew);
           
            ObjRef Ref = RemotingServices.Marshal(NewInstance, "WizardsElevatedProcessor");

            try
            {
                // Serve until Stop(); where the updater holds the mutex, also until it lets go.
                while (!NewInstance.Exit && (createdNew || !singleInstance.WaitOne(0)))
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }catch
            {

            }finally
            {
                RemotingServices.Unmarshal(Ref);
                singleInstance.Close();
            }
        }
    }

}

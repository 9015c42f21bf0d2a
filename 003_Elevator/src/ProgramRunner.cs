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
            Mutex singleInstance = new Mutex(false, "alvivik_builder_mutex");
           
            ObjRef Ref = RemotingServices.Marshal(NewInstance, "WizardsElevatedProcessor");

            try
            {
                while (!NewInstance.Exit && !singleInstance.WaitOne())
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

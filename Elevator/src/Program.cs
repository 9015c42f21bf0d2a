using System.Security.Principal;
using System.Windows.Forms;
using ApplicationUpdate.Client;


namespace Elevator
{
    public class Program
    {
        static Program()
        {
            StubHelpers.SetupStubbedApp();
        }

        static void Main()
        {
            ProgramRunner.Run();
        }
    }
}

/*
 * The static constructor runs the stub setup once, before App.Main starts the WPF application.
 */
using System;
using ApplicationUpdate.Client;

namespace CharacterBuilderUpdater
{
    public class AppStartup
    {
        static AppStartup()
        {
            StubHelpers.SetupStubbedApp();
        }

        [STAThread]
        public static void Main()
        {
            App.Main();
        }
    }
}

/*
 * Shows the splash image from the assembly resources at startup and keeps it until
 * CloseSplashScreen is called. Other code reaches this method through the typed App.Current
 * accessor.
 */
using System;
using System.Reflection;
using System.Windows;

namespace CharacterBuilderUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }

        public SplashScreen SplashScreen { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            this.SplashScreen = new SplashScreen(typeof(App).Assembly, "DDI_CB splash Builder.png");
            // Passing false turns off auto-close, so the splash stays up until the main window
            // closes it.
            this.SplashScreen.Show(false);
            base.OnStartup(e);
        }

        public void CloseSplashScreen()
        {
            if (this.SplashScreen != null)
            {
                this.SplashScreen.Close(TimeSpan.Zero);
                // Clearing the reference makes later calls do nothing.
                this.SplashScreen = null;
            }
        }

        public static App Current
        {
            get { return Application.Current as App; }
        }
    }
}

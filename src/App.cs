/*
 * Starts a WPF application with one titled window, runs the launcher's startup steps in a fixed
 * sequence, and calls CloseMta when the application exits.
 */
using System;
using System.Windows;

namespace Launch
{
    public class App : Application
    {
        public Launch launch = new Launch();

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run( new Window { Title = "Launch" } );
        }

        /// <summary>
        /// Because this is async void, OnStartup returns to WPF at the first await, so the steps
        /// after CheckBan run later on the UI thread while the window is already shown, and an
        /// exception in them is not caught here.
        /// </summary>
        protected override async void OnStartup( StartupEventArgs e )
        {
            base.OnStartup( e );
            launch.CheckLauncherVersion();
            launch.CheckServerStatus();
            await launch.CheckBan();
            launch.FolderMta();
            launch.CheckEdit();
            launch.CheckAlarm();
            launch.CheckUsername();
            await launch.BanLaunch();
            launch.ConnectToServer();
        }

        protected override void OnExit( ExitEventArgs e )
        {
            launch.CloseMta();
            base.OnExit( e );
        }
    }
}

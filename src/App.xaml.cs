/*
 * Allows only one running copy: at startup a named mutex is created, and if that name is already
 * taken, a message is shown and the process exits.
 */
using System;
using System.Windows;
using System.Threading;

namespace OTAP
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced while the app runs.
        /// </summary>
        private static Mutex mutex;
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
        }

        private static void App_Startup(object sender, StartupEventArgs e)
        {
            bool isAppRunning;
            mutex = new Mutex(true, "OTAP", out isAppRunning);
            if (!isAppRunning)
            {
                MessageBox.Show("OTAP is running.");
                System.Environment.Exit(0);
            }
        }
    }
}

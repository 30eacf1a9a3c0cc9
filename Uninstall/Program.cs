/*
 * Entry point that first relaunches itself from a copy under Temp, and otherwise runs the WPF app
 * inside a single-instance wrapper.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using Uninstall.Utils;

namespace Uninstall
{
    class Program
    {
        private static App _app;

        [STAThread]
        static void Main(string[] args)
        {
            // True means a copy under Temp was started, so this process ends at once.
            if (ExeHelper.TryRunCurrentExeInTempPath(args))
            {
                return;
            }

            var appWrapper = new SingleInstanceAppWrapper();
            appWrapper.Startup += SingleInstanceApp_Startup;
            appWrapper.Run(args);

            // _app stays null when the wrapper never raised Startup, so App.OnExit never ran and
            // the folder cleanup happens here instead.
            if (_app == null)
            {
                ExeHelper.TryDeleteCurrentExeDirectory();
            }
        }

        private static void SingleInstanceApp_Startup(object sender, StartupEventArgs e)
        {
            _app = new App();

            _app.InitializeComponent();

            _app.Run();

            // skip the wrapper's own run loop
            e.Cancel = true;
        }

    }

    public class SingleInstanceAppWrapper : WindowsFormsApplicationBase
    {
        public SingleInstanceAppWrapper()
        {
            // A second launch while one is running does not raise Startup in the new process.
            IsSingleInstance = true;
        }
    }

}

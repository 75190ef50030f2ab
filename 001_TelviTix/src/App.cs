using System;
using System.Collections.Generic;
using Microsoft.Shell;
using LogUtility;
using System.Windows;


namespace TelviTix
{
    /// <summary>
    /// Class App
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// The unique application identifier.
        /// </summary>
        private const string Unique = "My_Unique_Application_String";

        /// <summary>
        /// Entry point of the application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Only when this returns true is a window created; otherwise Main returns without
            // running the application.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();
                // A custom Main replaces the generated one, so this call is needed to apply
                // App.xaml, including its StartupUri.
                application.InitializeComponent();
                application.Run();
                SingleInstance<App>.Cleanup();
            }
        }

        #region ISingleInstanceApp Members

        /// <summary>
        /// Signals the external command line args.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>Boolean.</returns>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {

            // The passed arguments are not used; this always reports true.
            return true;
        }

        #endregion
    }
}

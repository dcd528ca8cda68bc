/*
 * Keeps the WPF application running after an unhandled exception on the UI thread: the message is
 * shown in a box and the exception is marked handled. At startup it also fixes the dispatcher
 * thread's UI culture to US English.
 */
using System.Windows;
using System.Windows.Threading;
using System.Globalization;

namespace SeldeBex
{
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Unhandled exception: " + e.Exception.Message,
            "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Hand);
            // Without Handled set, WPF would end the application once the box is closed.
            e.Handled = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Application.Current.Dispatcher.Thread.CurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag("en-US");
        }
    }
}

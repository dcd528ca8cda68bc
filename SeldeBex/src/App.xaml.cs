using System.Windows;
using System.Globalization;
using System;
using System.Threading;
using System.Security.Principal;
using System.Security.Permissions;

namespace SeldeBex
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
        /// <summary>
        /// Shows a message box when exceptions are not caught
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Exceptions</param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps the application running after the message. Only exceptions
            // raised on the UI dispatcher reach this handler.
            MessageBox.Show("Unhandled exception: " + e.Exception.Message, "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // set the UI culture to en-US
            // this is needed since a culture like de-DE would
            // cause bindings in XAML to break since they expect
            // en-US formatting
            App.Current.Dispatcher.Thread.CurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag("en-US");
        }
	}
}

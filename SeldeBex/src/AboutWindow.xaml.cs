using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Media.Imaging;

namespace SeldeBex
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			// This must run first, because it creates the named controls that the following lines
			// assign to.
			InitializeComponent();

            textBoxProdName.Text = "EIP Configuration Tool";
            
            textBoxDescription.Text = "The application manages the configuration of network settings of devices provided with netX chip.\n" +
                                      "First of all it allows to scan for devices via NetIdent protocol.\n" +  
                                      "The application shows the MAC address, Name, and IP address of all the devices retrieved and " +
                                      "it allows to modify the IP Address, Subnet mask and Gateway of a specific device.\n" +
                                      "Once a device is selected it is possible to configure its network settings.\n" +
                                      "The application will automatically give the device a provisional IP address in order to perform " +
                                      "the actual assignment via Ethernet/IP protocol.\n";

            imageAbout.Source = new BitmapImage(new Uri("images/imageEIPCT.jpg", UriKind.Relative));

            textBoxVersion.Text = "1.4.3 (AC), October 2023";
            txtBlockCalrevanLink.Text = "";
            textBoxCopyright.Text = "Copyright © " + 2023; 
        }

        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process from the link's full absolute URI, so the link opens outside this
            // window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops it from routing to further handlers.
            e.Handled = true;
        }
    }
}

/*
 * Dialog that edits a default subnet mask, a default gateway and a scan duration. The constructor
 * takes the current values, and SetNetworkFields splits each IPv4 string into four octet
 * properties, reachable by the window's bindings through DataContext = this. While the user types,
 * SelectNextField moves focus through the eight octet boxes and then to the timeout box as each
 * one fills. btnOK_Click joins the octets back into dotted strings and checks both as IPv4 and the
 * duration as positive. Only then does it set bNewSettingsOK and close, leaving the results in the
 * public properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Net.Sockets;

namespace SeldeBex
{
    /// <summary>
    /// Interaction logic for GeneralSettingsWindow.xaml
    /// </summary>
    public partial class GeneralSettingsWindow : Window
    {
        public string SubnetMaskSetting { set; get; }
        public string SubnetMaskSettingPart1 { set; get; }
        public string SubnetMaskSettingPart2 { set; get; }
        public string SubnetMaskSettingPart3 { set; get; }
        public string SubnetMaskSettingPart4 { set; get; }
        public string GatewaySetting { set; get; }
        public string GatewaySettingPart1 { set; get; }
        public string GatewaySettingPart2 { set; get; }
        public string GatewaySettingPart3 { set; get; }
        public string GatewaySettingPart4 { set; get; }
        public short ScanSeconds { get; set; }
        /// <summary>
        /// False unless btnOK_Click passes every check; Cancel, the window frame or a failed check
        /// all leave it false, so it separates an accepted dialog from a dismissed one.
        /// </summary>
        public bool bNewSettingsOK { get; set; }

        public GeneralSettingsWindow(string subnetMask, string gateway, short scanSecs)
        {
            InitializeComponent();

            // Makes this window the binding source; btnOK_Click reads the Part properties, not the
            // text boxes, so edits only count if they reach those properties through bindings.
            this.DataContext = this;

            SubnetMaskSetting = subnetMask;
            GatewaySetting = gateway;
            ScanSeconds = scanSecs;
            // Must run after the two whole strings are assigned, since it splits them; a string
            // that does not parse as a four-part IPv4 address leaves its Part properties null.
            SetNetworkFields();
            bNewSettingsOK = false;

            //Subscribe to a TextChanged event, so that whenever number of maximum characters
            //is entered in the text box, focus will be set to the next available text box;
            //Maximum text size for IP address part is 3 characters
            textSubnetMask1.TextChanged += SelectNextField;
            textSubnetMask2.TextChanged += SelectNextField;
            textSubnetMask3.TextChanged += SelectNextField;
            textSubnetMask4.TextChanged += SelectNextField;
            textGateway1.TextChanged += SelectNextField;
            textGateway2.TextChanged += SelectNextField;
            textGateway3.TextChanged += SelectNextField;
            textGateway4.TextChanged += SelectNextField;

            textSubnetMask1.Focus();
        }

        /// <summary>
        /// Each box passes focus on once its text length reaches MaxLength: mask 1 to 4, then
        /// gateway 1 to 4, then textScanTimeout. SelectAll makes new typing replace the old digits
        /// in the next box. A shorter octet such as "0" moves nothing, so the user moves on by
        /// hand.
        /// </summary>
        private void SelectNextField(object sender, EventArgs e)
        {
            if (sender == textSubnetMask1)
            {
                if (textSubnetMask1.Text.Length == textSubnetMask1.MaxLength)
                {
                    textSubnetMask2.Focus();
                    textSubnetMask2.SelectAll();
                }
            }
            else if (sender == textSubnetMask2)
            {
                if (textSubnetMask2.Text.Length == textSubnetMask2.MaxLength)
                {
                    textSubnetMask3.Focus();
                    textSubnetMask3.SelectAll();
                }
            }
            else if (sender == textSubnetMask3)
            {
                if (textSubnetMask3.Text.Length == textSubnetMask3.MaxLength)
                {
                    textSubnetMask4.Focus();
                    textSubnetMask4.SelectAll();
                }
            }
            else if (sender == textSubnetMask4)
            {
                if (textSubnetMask4.Text.Length == textSubnetMask4.MaxLength)
                {
                    textGateway1.Focus();
                    textGateway1.SelectAll();
                }
            }
            else if (sender == textGateway1)
            {
                if (textGateway1.Text.Length == textGateway1.MaxLength)
                {
                    textGateway2.Focus();
                    textGateway2.SelectAll();
                }
            }
            else if (sender == textGateway2)
            {
                if (textGateway2.Text.Length == textGateway2.MaxLength)
                {
                    textGateway3.Focus();
                    textGateway3.SelectAll();
                }
            }
            else if (sender == textGateway3)
            {
                if (textGateway3.Text.Length == textGateway3.MaxLength)
                {
                    textGateway4.Focus();
                    textGateway4.SelectAll();
                }
            }
            else if (sender == textGateway4)
            {
                if (textGateway4.Text.Length == textGateway4.MaxLength)
                {
                    textScanTimeout.Focus();
                    textScanTimeout.SelectAll();
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            IPAddress tmpSubnetMask;
            IPAddress tmpGateway;

            //combine separate subnet mask parts into a single string
            SubnetMaskSetting = SubnetMaskSettingPart1 + '.' + SubnetMaskSettingPart2 + '.' + SubnetMaskSettingPart3 + '.' + SubnetMaskSettingPart4;
            //combine separate gateway parts into a single string
            GatewaySetting = GatewaySettingPart1 + '.' + GatewaySettingPart2 + '.' + GatewaySettingPart3 + '.' + GatewaySettingPart4;

            // Checks run in the order mask, gateway, duration; the first failure shows a warning
            // and returns with the window still open for correction. TryParse also accepts IPv6
            // text, which is why each address gets a separate InterNetwork check.
            if (IPAddress.TryParse(SubnetMaskSetting, out tmpSubnetMask))
            {
                if (tmpSubnetMask.AddressFamily != AddressFamily.InterNetwork)
                {
                    MessageBox.Show("Default subnet mask not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (IPAddress.TryParse(GatewaySetting, out tmpGateway))
                {
                    if (tmpGateway.AddressFamily != AddressFamily.InterNetwork)
                    {
                        MessageBox.Show("Default gateway not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // ScanSeconds is a short, so this also rejects negatives: both 0 and -5 show
                    // the warning.
                    if (ScanSeconds > 0) //Scan must take at least 1 second
                    {
                        // The flag is set before Close, so it already reads true once the dialog
                        // has closed.
                        bNewSettingsOK = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Scan duration seconds requires an integer value greater than 0", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                }
                else
                {
                    MessageBox.Show("Default gateway not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

            }
            else
            {
                MessageBox.Show("Default subnet mask not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SetNetworkFields()
        {
            IPAddress tmpSubnetMask;
            IPAddress tmpGateway;
            string[] splittedSubnetMaskParts;
            string[] splittedGatewayParts;

            //set subnet mask fields
            if (IPAddress.TryParse(SubnetMaskSetting, out tmpSubnetMask))
            {
                if (tmpSubnetMask.AddressFamily == AddressFamily.InterNetwork)
                {
                    splittedSubnetMaskParts = SubnetMaskSetting.Split('.');

                    if (splittedSubnetMaskParts.Length == 4)
                    {
                        SubnetMaskSettingPart1 = splittedSubnetMaskParts[0];
                        SubnetMaskSettingPart2 = splittedSubnetMaskParts[1];
                        SubnetMaskSettingPart3 = splittedSubnetMaskParts[2];
                        SubnetMaskSettingPart4 = splittedSubnetMaskParts[3];
                    }
                }
            }

            //set gateway fields
            if (IPAddress.TryParse(GatewaySetting, out tmpGateway))
            {
                if (tmpGateway.AddressFamily == AddressFamily.InterNetwork)
                {
                    splittedGatewayParts = GatewaySetting.Split('.');

                    if (splittedGatewayParts.Length == 4)
                    {
                        GatewaySettingPart1 = splittedGatewayParts[0];
                        GatewaySettingPart2 = splittedGatewayParts[1];
                        GatewaySettingPart3 = splittedGatewayParts[2];
                        GatewaySettingPart4 = splittedGatewayParts[3];
                    }
                    
                }
            }
        }
    }
}

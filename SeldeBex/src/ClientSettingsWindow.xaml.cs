/*
 * Collects an IPv4 address, subnet mask and gateway for one client device, each entered as four
 * octet text boxes, and decides whether to accept them. The constructor takes the address from the
 * device's current value and the mask and gateway from the supplied defaults. It splits these into
 * the twelve Part properties, then wires all twelve boxes to move focus onward when full. The OK
 * handler rebuilds the three dotted strings from the Part properties and rejects any that is not
 * IPv4. For a changed address, it asks the user before reusing one that another client holds or
 * that answers on the network. Acceptance is recorded only in bNewSettingsOK, just before the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Net.Sockets;



namespace SeldeBex
{
    /// <summary>
    /// Interaction logic for ClientSettingsWindow.xaml
    /// </summary>
    public partial class ClientSettingsWindow : Window
    {
        /// <summary>
        /// Device being configured; its IPAddressCurrent fills the address fields and, in the OK
        /// handler, decides whether the in-use checks run.
        /// </summary>
        private ClientDevices clientDeviceSetting;
        /// <summary>
        /// Queried by the OK handler to see whether another client already holds the entered
        /// address.
        /// </summary>
        private ClientsCollection clientsColl;

        // Settings stored in properties

        public string IpAddressSetting { get; set; }
        /// <summary>
        /// The four Part properties per setting hold the octets as text; the OK handler joins them
        /// with dots, so these, not the text boxes, are what gets validated.
        /// </summary>
        public string IpAddressSettingPart1 { get; set; }
        public string IpAddressSettingPart2 { get; set; }
        public string IpAddressSettingPart3 { get; set; }
        public string IpAddressSettingPart4 { get; set; }

        /// <summary>
        /// Starts as DefaultSubnet, not as a value read from the device.
        /// </summary>
        public string SubnetMaskSetting { get; set; }
        public string SubnetMaskSettingPart1 { get; set; }
        public string SubnetMaskSettingPart2 { get; set; }
        public string SubnetMaskSettingPart3 { get; set; }
        public string SubnetMaskSettingPart4 { get; set; }

        /// <summary>
        /// Like the mask, starts from DefaultGateway; the device's own gateway is never read.
        /// </summary>
        public string GatewaySetting { get; set; }
        public string GatewaySettingPart1 { get; set; }
        public string GatewaySettingPart2 { get; set; }
        public string GatewaySettingPart3 { get; set; }
        public string GatewaySettingPart4 { get; set; }

        /// <summary>
        /// Kept so the Set Default button can refill the mask and gateway boxes after the user has
        /// edited them.
        /// </summary>
        public string DefaultSubnet { get; set; }
        public string DefaultGateway { get; set; }

        /// <summary>
        /// Stays false on Cancel, on closing the window any other way, on any validation failure
        /// and on any declined prompt; only a fully accepted OK sets it true.
        /// </summary>
        public bool bNewSettingsOK { get; set; }



        /// <summary>
        /// clientDevice must be non-null, since its EthAddress and IPAddressCurrent are read
        /// immediately.
        /// </summary>
        public ClientSettingsWindow(ClientDevices clientDevice, ClientsCollection clients, string defSubnet, string defGateway)
        {


            this.InitializeComponent();

            this.Title = "IP Configuration for " + clientDevice.EthAddress;
            this.clientDeviceSetting = clientDevice;
            this.clientsColl = clients;
            DefaultSubnet = defSubnet;
            DefaultGateway = defGateway;


            // Only the address comes from the device; if it is not a four-part dotted IPv4 string,
            // the address Part properties stay null.
            IpAddressSetting = clientDeviceSetting.IPAddressCurrent;


            SubnetMaskSetting = DefaultSubnet;
            GatewaySetting = DefaultGateway;

            SetClientFields();  // Do this before the TextChanged event is setup to avoid extra calls - will work either way

            // The window itself is the binding source for its fields. Set once the parts are
            // filled, since they raise no change notification for the bindings to see.
            this.DataContext = this;

            // Set before any user action so that closing without OK reports rejection.
            bNewSettingsOK = false;


            // Attach events to do auto tabbing after entering each IP Address component
            this.textIPAddr1.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textIPAddr2.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textIPAddr3.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textIPAddr4.TextChanged += new TextChangedEventHandler(this.SelectNextField);

            this.textSubnetMask1.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textSubnetMask2.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textSubnetMask3.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textSubnetMask4.TextChanged += new TextChangedEventHandler(this.SelectNextField);

            this.textGateway1.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textGateway2.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            this.textGateway3.TextChanged += new TextChangedEventHandler(this.SelectNextField);
            // textGateway4 is wired too, but the handler has no branch for it, so filling the last
            // box leaves focus there.
            this.textGateway4.TextChanged += new TextChangedEventHandler(this.SelectNextField);


            // Starts the user in the first address octet so typing flows through the auto-tab
            // chain.
            this.textIPAddr1.Focus();

        }



        /// <summary>
        /// Moves focus to the next of the twelve boxes once the sending box holds MaxLength
        /// characters, and selects that box's text so typing replaces it. Example: with MaxLength
        /// 3, typing a third digit into textIPAddr4 jumps to textSubnetMask1. A shorter octet such
        /// as "10" never fills the box, so the user moves on manually. Text set by code, as in
        /// SetDefaultFields, also raises TextChanged and can move focus.
        /// </summary>
        private void SelectNextField(object sender, EventArgs e)
        {
            if (sender == this.textIPAddr1 && this.textIPAddr1.Text.Length == this.textIPAddr1.MaxLength)
            {
                this.textIPAddr2.Focus();
                this.textIPAddr2.SelectAll();
            }
            else if (sender == this.textIPAddr2 && this.textIPAddr2.Text.Length == this.textIPAddr2.MaxLength)
            {
                this.textIPAddr3.Focus();
                this.textIPAddr3.SelectAll();
            }
            else if (sender == this.textIPAddr3 && this.textIPAddr3.Text.Length == this.textIPAddr3.MaxLength)
            {
                this.textIPAddr4.Focus();
                this.textIPAddr4.SelectAll();
            }
            else if (sender == this.textIPAddr4 && this.textIPAddr4.Text.Length == this.textIPAddr4.MaxLength)
            {
                this.textSubnetMask1.Focus();
                this.textSubnetMask1.SelectAll();
            }
            else if (sender == this.textSubnetMask1 && this.textSubnetMask1.Text.Length == this.textSubnetMask1.MaxLength)
            {
                this.textSubnetMask2.Focus();
                this.textSubnetMask2.SelectAll();
            }
            else if (sender == this.textSubnetMask2 && this.textSubnetMask2.Text.Length == this.textSubnetMask2.MaxLength)
            {
                this.textSubnetMask3.Focus();
                this.textSubnetMask3.SelectAll();
            }
            else if (sender == this.textSubnetMask3 && this.textSubnetMask3.Text.Length == this.textSubnetMask3.MaxLength)
            {
                this.textSubnetMask4.Focus();
                this.textSubnetMask4.SelectAll();
            }
            else if (sender == this.textSubnetMask4 && this.textSubnetMask4.Text.Length == this.textSubnetMask4.MaxLength)
            {
                this.textGateway1.Focus();
                this.textGateway1.SelectAll();
            }
            else if (sender == this.textGateway1 && this.textGateway1.Text.Length == this.textGateway1.MaxLength)
            {
                this.textGateway2.Focus();
                this.textGateway2.SelectAll();
            }
            else if (sender == this.textGateway2 && this.textGateway2.Text.Length == this.textGateway2.MaxLength)
            {
                this.textGateway3.Focus();
                this.textGateway3.SelectAll();
            }
            else if (sender == this.textGateway3 && this.textGateway3.Text.Length == this.textGateway3.MaxLength)
            {
                this.textGateway4.Focus();
                this.textGateway4.SelectAll();
            }


        }



        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            IPAddress parsedIP;
            IPAddress parsedSubnet;
            IPAddress parsedGateway;
            bool bPromptOK = true;

            // Built from the Part properties rather than the text boxes; a null part concatenates
            // as an empty string, giving something like "192..1.10".
            this.IpAddressSetting = this.IpAddressSettingPart1 + "." + this.IpAddressSettingPart2 + "." + this.IpAddressSettingPart3 + "." + this.IpAddressSettingPart4;
            this.SubnetMaskSetting = this.SubnetMaskSettingPart1 + "." + this.SubnetMaskSettingPart2 + "." + this.SubnetMaskSettingPart3 + "." + this.SubnetMaskSettingPart4;
            this.GatewaySetting = this.GatewaySettingPart1 + "." + this.GatewaySettingPart2 + "." + this.GatewaySettingPart3 + "." + this.GatewaySettingPart4;




            // Each setting must both parse and be InterNetwork (IPv4); a failure warns and
            // returns, leaving the window open for correction. Checks run address, mask, gateway
            // in that order, so only the first bad field is reported.
            if (IPAddress.TryParse(IpAddressSetting, out parsedIP))
            {
                if (parsedIP.AddressFamily != AddressFamily.InterNetwork)
                {
                    MessageBox.Show("IP Address not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                MessageBox.Show("IP Address not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (IPAddress.TryParse(SubnetMaskSetting, out parsedSubnet))
            {
                if (parsedSubnet.AddressFamily != AddressFamily.InterNetwork)
                {
                    MessageBox.Show("Subnet Mask not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Subnet Mask not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            if (IPAddress.TryParse(GatewaySetting, out parsedGateway))
            {
                if (parsedGateway.AddressFamily != AddressFamily.InterNetwork)
                {
                    MessageBox.Show("Gateway not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Gateway not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Test that the IP address is not already in use
            if (!clientDeviceSetting.IPAddressCurrent.Equals(this.IpAddressSetting))
            {

                // First check other selected clients
                if (clientsColl.IsIPUsed(this.IpAddressSetting))
                {
                    // Answering No blocks acceptance and also skips the network probe below; Yes
                    // falls through to it.
                    if (MessageBox.Show("The selected IP Address appears to be assigned to another device. Would you like to use it anyway?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question)== MessageBoxResult.No)
                        bPromptOK = false;
                }

                // Then see if the IP Address is alive

                if (bPromptOK)
                {
                    // Reached only for a changed address that the user has not already declined.
                    if (CommonUtils.CheckIPAlive(this.IpAddressSetting))
                    {
                        // Prompt if ok before returning
                        if (MessageBox.Show("IP Address already in use on local network. Would you like to use it anyway?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            bPromptOK = false;
                    }
                }

            }

            if (bPromptOK)
            {
                this.bNewSettingsOK = true; // Store a flag that the settings are accepted
                this.Close();
            }
        }



        /// <summary>
        /// Closes without touching bNewSettingsOK, so it keeps the false value set in the
        /// constructor.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Restores only the mask and gateway; the address boxes keep what the user typed.
        /// </summary>
        private void btnSet_Default(object sender, RoutedEventArgs e)
        {
            SetDefaultFields();
        }



        private void SetClientFields()
        {
            IPAddress parsedIP;
            IPAddress parsedSubnet;
            IPAddress parsedGateway;
            string[] ipParts;
            string[] subnetParts;
            string[] gatewayParts;

            // Initially set the current UI client info
            if (IPAddress.TryParse(this.IpAddressSetting, out parsedIP))
            {
                if (parsedIP.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipParts = this.IpAddressSetting.Split('.');

                    // Split the IP into four parts
                    if (ipParts.Length == 4)
                    {
                        this.IpAddressSettingPart1 = ipParts[0];
                        this.IpAddressSettingPart2 = ipParts[1];
                        this.IpAddressSettingPart3 = ipParts[2];
                        this.IpAddressSettingPart4 = ipParts[3];
                    }
                }
            }



            if (IPAddress.TryParse(this.SubnetMaskSetting, out parsedSubnet))
            {
                if (parsedSubnet.AddressFamily == AddressFamily.InterNetwork)
                {
                    subnetParts = this.SubnetMaskSetting.Split('.');

                    // Split the subnet mask into four parts
                    if (subnetParts.Length == 4)
                    {
                        this.SubnetMaskSettingPart1 = subnetParts[0];
                        this.SubnetMaskSettingPart2 = subnetParts[1];
                        this.SubnetMaskSettingPart3 = subnetParts[2];
                        this.SubnetMaskSettingPart4 = subnetParts[3];
                    }
                }
            }


            if (IPAddress.TryParse(this.GatewaySetting, out parsedGateway))
            {
                if (parsedGateway.AddressFamily == AddressFamily.InterNetwork)
                {
                    gatewayParts = this.GatewaySetting.Split('.');

                    // Split the gateway into four parts
                    if (gatewayParts.Length == 4)
                    {
                        this.GatewaySettingPart1 = gatewayParts[0];
                        this.GatewaySettingPart2 = gatewayParts[1];
                        this.GatewaySettingPart3 = gatewayParts[2];
                        this.GatewaySettingPart4 = gatewayParts[3];
                    }
                }
            }
        }




        /// <summary>
        /// Applies the same parse, IPv4 and four-part checks as SetClientFields, but writes the
        /// text boxes directly instead of the Part properties, so the change shows on screen. A
        /// default that fails any check leaves its boxes unchanged.
        /// </summary>
        private void SetDefaultFields()
        {
            IPAddress parsedSubnet;
            IPAddress parsedGateway;
            string[] subnetParts;
            string[] gatewayParts;


            if (IPAddress.TryParse(this.DefaultSubnet, out parsedSubnet))
            {
                if (parsedSubnet.AddressFamily == AddressFamily.InterNetwork)
                {
                    subnetParts = this.DefaultSubnet.Split('.');

                    // Split the subnet mask into four parts
                    if (subnetParts.Length == 4)
                    {
                        // Each assignment raises TextChanged with the handlers already attached,
                        // so focus may advance through the mask boxes as full octets such as "255"
                        // arrive.
                        this.textSubnetMask1.Text = subnetParts[0];
                        this.textSubnetMask2.Text = subnetParts[1];
                        this.textSubnetMask3.Text = subnetParts[2];
                        this.textSubnetMask4.Text = subnetParts[3];
                    }
                }
            }


            if (IPAddress.TryParse(this.DefaultGateway, out parsedGateway))
            {
                if (parsedGateway.AddressFamily == AddressFamily.InterNetwork)
                {
                    gatewayParts = this.DefaultGateway.Split('.');

                    // Split the gateway into four parts
                    if (gatewayParts.Length == 4)
                    {
                        this.textGateway1.Text = gatewayParts[0];
                        this.textGateway2.Text = gatewayParts[1];
                        this.textGateway3.Text = gatewayParts[2];
                        this.textGateway4.Text = gatewayParts[3];
                    }
                }
            }
        }
    }
}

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
        // accessor properties
        #region public_accessor_fields

        /// <summary>
        /// IP Address complete string
        /// </summary>
        public string IpAddressSetting { get; set; }

        /// <summary>
        /// 1st IP Address field: largest byte
        /// </summary>
        public string IpAddressSettingPart1 { get; set; }

        /// <summary>
        /// 2nd IP Address field
        /// </summary>
        public string IpAddressSettingPart2 { get; set; }

        /// <summary>
        /// 3rd IP Address field
        /// </summary>
        public string IpAddressSettingPart3 { get; set; }

        /// <summary>
        /// 4th IP Address field: lower byte 
        /// </summary>
        public string IpAddressSettingPart4 { get; set; }


        /// <summary>
        /// Subnet Mask complete string
        /// </summary>
        public string SubnetMaskSetting { get; set; }

        /// <summary>
        /// 1st Subnet Mask address field: largest byte
        /// </summary>
        public string SubnetMaskSettingPart1 { get; set; }

        /// <summary>
        /// 2nd Subnet Mask address field
        /// </summary>
        public string SubnetMaskSettingPart2 { get; set; }

        /// <summary>
        /// 3rd Subnet Mask address field
        /// </summary>
        public string SubnetMaskSettingPart3 { get; set; }

        /// <summary>
        /// 4th Subnet Mask address field: lower byte
        /// </summary>
        public string SubnetMaskSettingPart4 { get; set; }

        /// <summary>
        /// Gateway complete string
        /// </summary>
        public string GatewaySetting { get; set; }

        /// <summary>
        /// 1st Gateway address field: largest byte
        /// </summary>
        public string GatewaySettingPart1 { get; set; }

        /// <summary>
        /// 2nd Gateway address field
        /// </summary>
        public string GatewaySettingPart2 { get; set; }

        /// <summary>
        /// 3rd Gateway address field
        /// </summary>
        public string GatewaySettingPart3 { get; set; }

        /// <summary>
        /// 4th Gateway address field: lower byte
        /// </summary>
        public string GatewaySettingPart4 { get; set; }

        /// <summary>
        /// Default value for subnet mask
        /// </summary>
        public string DefaultSubnet { get; set; }

        /// <summary>
        /// Default gateway address
        /// </summary>
        public string DefaultGateway { get; set; }

        /// <summary>
        /// Signals whether new settings have been accepted by user
        /// </summary>
        public bool bNewSettingsOK { get; set; }
        #endregion public_accessor_fields

        /// <summary>
        /// The device being edited; its IPAddressCurrent decides whether the duplicate checks in
        /// btnOK_Click run at all.
        /// </summary>
        private ClientDevices clientDeviceSetting;  // the client whose network parameters are used to modify its settings
        /// <summary>
        /// Used only through IsIPUsed, and only when the typed address differs from the device's
        /// current one.
        /// </summary>
        private ClientsCollection clientsColl;        // contains the full clients list

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientDevice"></param>
        public ClientSettingsWindow(ClientDevices clientDevice, 
                                    ClientsCollection clients,
                                    string defSubnet,
                                    string defGateway)
        {
            // Must run before anything below uses the named text boxes, since they are created
            // here.
            this.InitializeComponent();
    
            // use the device Ethernet address in the window title
            this.Title = "IP Configuration for " + clientDevice.EthAddress;

            // keep reference to client whose settings are to be modified
            clientDeviceSetting = clientDevice;
            clientsColl = clients;          // keep reference to all clients

            // Kept so the Default button can apply them again later.
            DefaultSubnet = defSubnet;
            DefaultGateway = defGateway;

            // initialize UI fields accordingly with reference client settings
            IpAddressSetting = clientDeviceSetting.IPAddressCurrent;
            // Only the IP address comes from the device; subnet mask and gateway start from the
            // defaults passed in, not from the device's own values.
            SubnetMaskSetting = DefaultSubnet;
            GatewaySetting = DefaultGateway;

            // A part is filled only when its source string is a four-part IPv4 address; otherwise
            // that group of Part properties stays null.
            this.SetClientFields();

            // The XAML bindings resolve against this window's own Part properties. TextBox.Text
            // binds two-way by default, and with UpdateSourceTrigger=PropertyChanged each
            // keystroke is written back, so btnOK_Click reads the Part properties rather than the
            // boxes. Set once the parts are filled, since they raise no change notification.
            this.DataContext = this;
            
            // Stays false unless OK passes every check. Cancel or closing from the title bar
            // leaves it false, and the caller must test it before reading the *Setting strings.
            bNewSettingsOK = false;     // istruct caller that this form didn't end with a valid IP config

            // subscribe some fieds for tab key simulation
            this.textIPAddr1.TextChanged  += new TextChangedEventHandler(SelectNextField);
            this.textIPAddr2.TextChanged  += new TextChangedEventHandler(SelectNextField);
            this.textIPAddr3.TextChanged  += new TextChangedEventHandler(SelectNextField);
            this.textIPAddr4.TextChanged  += new TextChangedEventHandler(SelectNextField);
            this.textSubnetMask1.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textSubnetMask2.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textSubnetMask3.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textSubnetMask4.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textGateway1.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textGateway2.TextChanged += new TextChangedEventHandler(SelectNextField);
            this.textGateway3.TextChanged += new TextChangedEventHandler(SelectNextField);
            // textGateway4 has no following field, so SelectNextField does nothing for it.
            this.textGateway4.TextChanged += new TextChangedEventHandler(SelectNextField);

            this.textIPAddr1.Focus();
        }
        

        /// <summary>
        /// Simulates TAB key strokes until the last field is completed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void SelectNextField(object sender, System.EventArgs e)
        {
            // simulates tab stroke
            if (sender == this.textIPAddr1 && this.textIPAddr1.Text.Length == this.textIPAddr1.MaxLength)
            {
                // Focus moves only when a box reaches MaxLength, three characters here; a shorter
                // entry such as "1" needs a manual Tab. SelectAll lets the next digits typed
                // replace what the following box held.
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
                // Text set from code fires TextChanged too, so SetDefaultFields writing a
                // three-digit part such as "255" also moves the focus along.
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



        /// <summary>
        /// Checks inserted parameters and closes after update
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            IPAddress objIPAddr, objSubnetMask, objGateway;
            // Cleared only when the user answers No to a duplicate warning; the window then stays
            // open with the entries kept for editing.
            bool bSetParams = true; // enable closing


            // check IP
            IpAddressSetting = IpAddressSettingPart1 + "." +
                               IpAddressSettingPart2 + "." +
                               IpAddressSettingPart3 + "." +
                               IpAddressSettingPart4;

            // The *Setting strings are overwritten on every OK attempt, including one that fails
            // below. A null part adds nothing, so an empty last box gives e.g. "192.168.1." and
            // the parse checks decide.
            SubnetMaskSetting = SubnetMaskSettingPart1 + "." +
                                SubnetMaskSettingPart2 + "." +
                                SubnetMaskSettingPart3 + "." +
                                SubnetMaskSettingPart4;

            GatewaySetting = GatewaySettingPart1 + "." +
                             GatewaySettingPart2 + "." +
                             GatewaySettingPart3 + "." +
                             GatewaySettingPart4;

            // parse string ip address into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.IpAddressSetting, out objIPAddr)) && (objIPAddr.AddressFamily == AddressFamily.InterNetwork))
            {
                // parse string subnet mask into network IPAddress classes and deep check the results
                if ((IPAddress.TryParse(this.SubnetMaskSetting, out objSubnetMask)) && (objSubnetMask.AddressFamily == AddressFamily.InterNetwork))
                {
                    if ((IPAddress.TryParse(this.GatewaySetting, out objGateway)) && (objGateway.AddressFamily == AddressFamily.InterNetwork))
                    {
                        // if current IP address is different from new one, check IP availability
                        if (!clientDeviceSetting.IPAddressCurrent.Equals(IpAddressSetting))
                        {
                            // valid IP address insertion, check compatibility of newly set ip with other clients of this device ip range base
                            if (this.clientsColl.IsIPUsed(this.IpAddressSetting))
                            {
                                // Reached only when the typed text differs from IPAddressCurrent.
                                // This is an ordinal string comparison, so any textual difference
                                // such as a leading zero counts as a change.
                                string messageBoxText = "The selected IP Address appears to be assigned to another device. Would you like to use it anyway?";
                                string caption = "Confirmation";
                                MessageBoxButton button4 = MessageBoxButton.YesNo;
                                MessageBoxImage icon = MessageBoxImage.Question;

                                MessageBoxResult result = MessageBox.Show(messageBoxText, caption, button4, icon);
                                // No keeps the window open; Yes accepts the address although
                                // another known client holds it.
                                if (result == MessageBoxResult.No)
                                    bSetParams = false;       // discard and ask user again
                            }

                            // valid IP address insertion, check compatibility of newly set ip with other devices on lan base
                            if ((bSetParams) && (CommonUtils.CheckIPAlive(this.IpAddressSetting)))
                            {
                                // Runs only if the first warning was not declined. CheckIPAlive
                                // pings on the UI thread and can hold the dialog for up to
                                // PING_TIMEOUT (1000 ms); any ping failure counts as not in use.
                                string messageBoxText = "IP Address already in use on local network. Would you like to use it anyway?";
                                string caption = "Confirmation";
                                MessageBoxButton button4 = MessageBoxButton.YesNo;
                                MessageBoxImage icon = MessageBoxImage.Question;

                                MessageBoxResult result = MessageBox.Show(messageBoxText, caption, button4, icon);
                                if (result == MessageBoxResult.No)
                                    bSetParams = false; // discard and ask user again
                            }
                        }

                        // if user asked to set duplicate ip, close form and signal application to proceed
                        if (bSetParams == true)
                        {
                            // Only path that sets the flag. Close is used without DialogResult, so
                            // the caller learns the outcome from bNewSettingsOK.
                            bNewSettingsOK = true;          // inform code-side that this window did not end prematurely
                            this.Close();                   // validate values and close
                        }
                    }
                    else
                    {
                        // Checks are nested in the order IP, mask, gateway, so only the first
                        // malformed entry is reported and the window stays open.
                        MessageBox.Show("Gateway not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("Subnet Mask not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("IP Address not in the correct format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Calls form close only
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // bNewSettingsOK stays false; the *Setting strings may still hold text from an earlier
            // rejected OK attempt.
            this.Close();                       // close only: caller will discard eventual changes
        }


        /// <summary>
        /// Sets only the default subnet mask and gateway fields, the IP address fields are retained
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void btnSet_Default(object sender, RoutedEventArgs e)
        {
            // The IP address boxes are left as typed; mask and gateway are replaced only when the
            // stored default is a valid four-part IPv4 string.
            this.SetDefaultFields();
        }


        /// <summary>
        /// Set IP address fields with current client data
        /// </summary>
        private void SetClientFields()
        {
            IPAddress objIPAddr, objSubnetMask, objGateway;

            // parse string ip address into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.IpAddressSetting, out objIPAddr)) && (objIPAddr.AddressFamily == AddressFamily.InterNetwork))
            {
                // get IP address fields
                string[] strIPAddr = this.IpAddressSetting.Split('.');
                // split ip address into fields
                if (strIPAddr.Length == 4)
                {
                    this.IpAddressSettingPart1 = strIPAddr[0];
                    this.IpAddressSettingPart2 = strIPAddr[1];
                    this.IpAddressSettingPart3 = strIPAddr[2];
                    this.IpAddressSettingPart4 = strIPAddr[3];
                }
            }

            // parse string subnet mask into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.SubnetMaskSetting, out objSubnetMask)) && (objSubnetMask.AddressFamily == AddressFamily.InterNetwork))
            {
                // get IP address fields
                string[] strIPAddr = this.SubnetMaskSetting.Split('.');
                // split subnet mask into fields
                if (strIPAddr.Length == 4)
                {
                    this.SubnetMaskSettingPart1 = strIPAddr[0];
                    this.SubnetMaskSettingPart2 = strIPAddr[1];
                    this.SubnetMaskSettingPart3 = strIPAddr[2];
                    this.SubnetMaskSettingPart4 = strIPAddr[3];
                }
            }

             // parse string default gateway into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.GatewaySetting, out objGateway)) && (objGateway.AddressFamily == AddressFamily.InterNetwork))
            {
                // get IP address fields
                string[] strIPAddr = this.GatewaySetting.Split('.');
                // split gateway into fields
                if (strIPAddr.Length == 4)
                {
                    this.GatewaySettingPart1 = strIPAddr[0];
                    this.GatewaySettingPart2 = strIPAddr[1];
                    this.GatewaySettingPart3 = strIPAddr[2];
                    this.GatewaySettingPart4 = strIPAddr[3];
                }
            }
        }


        /// <summary>
        /// Set subnet mask and gateway fields with default values
        /// </summary>
        private void SetDefaultFields()
        {
            IPAddress objSubnetMask, objGateway;

            // parse string subnet mask into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.DefaultSubnet, out objSubnetMask)) && (objSubnetMask.AddressFamily == AddressFamily.InterNetwork))
            {
                // get IP address fields
                string[] strIPAddr = this.DefaultSubnet.Split('.');
                // split subnet mask into fields
                if (strIPAddr.Length == 4)
                {
                    // Writes the text boxes, not the Part properties. The properties raise no
                    // change notification, so setting them would not update the boxes, while
                    // setting Text pushes the value back through the two-way binding.
                    this.textSubnetMask1.Text = strIPAddr[0];
                    this.textSubnetMask2.Text = strIPAddr[1];
                    this.textSubnetMask3.Text = strIPAddr[2];
                    this.textSubnetMask4.Text = strIPAddr[3];
                }
            }

            // parse string default gateway into network IPAddress classes and deep check the results
            if ((IPAddress.TryParse(this.DefaultGateway, out objGateway)) && (objGateway.AddressFamily == AddressFamily.InterNetwork))
            {
                // get IP address fields
                string[] strIPAddr = this.DefaultGateway.Split('.');
                // split gateway into fields
                if (strIPAddr.Length == 4)
                {
                    // A gateway part like "0" is shorter than MaxLength and does not move the
                    // focus, unlike a three-digit mask part.
                    this.textGateway1.Text = strIPAddr[0];
                    this.textGateway2.Text = strIPAddr[1];
                    this.textGateway3.Text = strIPAddr[2];
                    this.textGateway4.Text = strIPAddr[3];
                }
            }
        }


    }
}

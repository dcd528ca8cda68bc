/*
 * Main window of a WPF tool that finds devices through the NetIdent protocol and rewrites their
 * network settings. At startup it loads a saved configuration, picks the first IPv4 Ethernet
 * adapter and binds the device collection to a sorted list view; on close it saves the
 * configuration and the device list as XML. A scan starts a NetIdent master on its own thread.
 * Identify replies from that master are passed through the dispatcher into the shared clients
 * collection while a modal progress window runs. Changing a device runs two stages in order: a
 * NetIdent set-address request gives it a provisional address in the adapter's range, then
 * EtherNet/IP requests sent to that address switch it to static mode and write the chosen address,
 * mask and gateway. AdapterIP, clients and cNetIdent are shared by all these paths, and cNetIdent
 * is non-null only between StartNetIdentMaster and StopNetIdentMaster.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Data;
using NSharp.Core.Logging;

namespace SeldeBex
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Member Variables
        /// <summary>
        /// Device list bound to listViewClients; the NetIdent reply handlers add and update
        /// entries, and the whole collection is written as XML when the window closes.
        /// </summary>
        private ClientsCollection clients;
        /// <summary>
        /// Settings loaded from and saved back to the configuration file; after the constructor it
        /// is non-null, because defaults are built whenever loading fails.
        /// </summary>
        private EIPCTConfig config;
        /// <summary>
        /// Running NetIdent master, set by StartNetIdentMaster and cleared by StopNetIdentMaster,
        /// so callers test it for null after starting.
        /// </summary>
        private clsNetIdent cNetIdent;
        /// <summary>
        /// Thread running cNetIdent.StartNetIdentMaster; a new one is created for every scan or
        /// address assignment.
        /// </summary>
        Thread netIdentThread;
        /// <summary>
        /// Parameterless delegate used to hand work to Dispatcher.Invoke so it runs on the UI
        /// thread.
        /// </summary>
        private delegate void SimpleDelegate();
        private NLogLogger logger;
        #endregion

        #region Public variables
        //List of Ethernet adapters
        public List<CAdapters> ListOfAdapters { get; set; }
        public string MacMask;
        /// <summary>
        /// IPv4 address of the selected adapter, set at startup to the first Ethernet IPv4 address
        /// found and changed by menuAdapter_Click. Empty means no adapter, and ScanNetIdent refuses
        /// to run.
        /// </summary>
        public string AdapterIP;
        /// <summary>
        /// Subnet mask, gateway and scan duration in seconds offered for devices; loaded from
        /// config or CommonUtils defaults and edited through the general settings dialog.
        /// </summary>
        public string SubnetMask;
        public string Gateway;
        public ushort ScanSecsTimeout;

        /// <summary>
        /// Serializers built once in the constructor, one for ClientsCollection and one for
        /// EIPCTConfig.
        /// </summary>
        public XmlSerializer clientsSerializer;
        public XmlSerializer configSerializer;
        /// <summary>
        /// Scanned Devices Ilist
        /// </summary>
        public CollectionView clientsView;
        #endregion

        #region Private variables
        //Ethernet/IP communication Object
        private CEthernetIP objEthernetIP;
        /// <summary>
        /// Target of SerializeClientsInfos and the suffix of the window title; empty until the
        /// window closes.
        /// </summary>
        public string clientsSerializationFile;
        /// <summary>
        /// Both folders are built under the user's Personal special folder and created in the
        /// constructor.
        /// </summary>
        public string confFolderPath;
        public string serFolderPath;
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            //Set the data context for the Data Binding
            this.DataContext = this;
            // The process count below includes this process, so if MAX_PROC_INSTANCES_ALLOWED were
            // 1, a second copy would see 2 and shut down.
            Process currentProcess = Process.GetCurrentProcess();
            this.clientsSerializationFile = "";
            // The title is the default title followed by the serialization file name, which is
            // empty at this point.
            this.Title = CommonUtils.DEFAULT_MAIN_WINDOW_TITLE + this.clientsSerializationFile;

            if (Process.GetProcessesByName(currentProcess.ProcessName).Length > CommonUtils.MAX_PROC_INSTANCES_ALLOWED)
            {
                MessageBox.Show("Another istance of this application (" + currentProcess.ProcessName + ") is already running. Close it before launching the application again", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
            }
            else
            {
                // The Closing handler saves the configuration and the device list, so every way of
                // closing the window persists them.
                Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);

                //Init serializer that will be used on clientsCollection class
                //Provide the expected type to the serializer.
                this.clientsSerializer = new XmlSerializer(typeof(ClientsCollection));
                this.configSerializer = new XmlSerializer(typeof(EIPCTConfig));
                // The logger is created before any other step that logs; LogMessage skips logging
                // while it is null.
                this.logger = new NLogLogger(CommonUtils.LOGGER_NAME);
                LogMessage(this.logger, "***-------------------------Application started----------------------------***", LogLevel.Info);

                //Init clients list
                this.clients = new ClientsCollection();

                //Init adapters list
                ListOfAdapters = new List<CAdapters>();

                //Init ListView clients
                ResetListView();

                //Get configuration folder path
                this.confFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + CommonUtils.CONFIGURATION_FOLDER;
                this.serFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + CommonUtils.SERIALIZATION_FOLDER;
                // CreateDirectory does nothing when the folder already exists, so this runs on
                // every start.
                Directory.CreateDirectory(this.confFolderPath);
                Directory.CreateDirectory(this.serFolderPath);

                //De-serialize EIPConfigurationTool config file
                if (DeserializeEIPCTConfig() == true)
                {
                    // Values loaded from the file become the working settings for this session.
                    this.SubnetMask = this.config.DefaultSubnetMask;
                    this.Gateway = this.config.DefaultGateway;
                    this.ScanSecsTimeout = this.config.DefaultScanSecsTimeout;
                }
                else
                {
                    // With no readable file, the defaults are also written into a new config
                    // object, so the closing handler saves them and the next start finds a file.
                    this.config = new EIPCTConfig();
                    this.SubnetMask = CommonUtils.DEFAULT_SUBNET_MASK;
                    this.Gateway = CommonUtils.DEFAULT_GATEWAY;
                    this.ScanSecsTimeout = CommonUtils.DEFAULT_SCAN_SECS_TIMEOUT;
                    this.config.SetProperties(this.SubnetMask, this.Gateway, this.ScanSecsTimeout);
                }

                //Get Ethernet Interface with IP
                AdapterIP = this.GetEthNetworkInterfaceIP();
                // GetEthNetworkInterfaceIP returns an empty string when no Ethernet interface has
                // an IPv4 address.
                if (string.IsNullOrWhiteSpace(AdapterIP))
                {
                    this.SetGeneralStatusTBox("No Ethernet interface found on application startup");
                    this.logFromMainThread("No Ethernet interface found on application startup", LogLevel.Warn);
                    MessageBox.Show("No Ethernet interface found: before taking any further actions check the PC Ethernet adapter settings, then restart the program", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Application.Current.Shutdown();
                }
                else
                {
                    // The chosen adapter is also shown in the status line, through
                    // SetDefaultGeneralStatusTBox.
                    logFromMainThread("Ethernet Adapter in use: " + AdapterIP, LogLevel.Info);
                    this.SetDefaultGeneralStatusTBox();
                }

                //Init ethernetIP obj
                this.objEthernetIP = new CEthernetIP(AdapterIP);

                //Get FileVersion
                string sVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                //Set image source
                imageEIP.Source = new BitmapImage(new Uri("images/imageEIPCT.jpg", UriKind.Relative));

                //Version type
                logFromMainThread("APP VERSION TYPE: " + "Anonymous Company" + " version " + sVersion, LogLevel.Info);
            }
        }

        /// <summary>
        /// Binds the list view to clients.clientItems and sorts its default view by Status
        /// ascending, then by InsDateAndTime descending, so within one status the newest entries
        /// come first.
        /// </summary>
        public void ResetListView()
        {
            this.listViewClients.ItemsSource = this.clients.clientItems;
            // The default view is shared by every binding to the same source, so
            // clientsView.Refresh elsewhere reapplies this sort to what the list shows.
            this.clientsView = (CollectionView)CollectionViewSource.GetDefaultView(this.listViewClients.ItemsSource);

            this.clientsView.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Ascending));
            this.clientsView.SortDescriptions.Add(new SortDescription("InsDateAndTime", ListSortDirection.Descending));
            this.clientsView.Refresh();
        }

        /// <summary>
        /// Saves the configuration, then the device list, to disk. Any exception is logged and the
        /// close still goes ahead, because this handler does not set e.Cancel.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                //Serialize ETIP configuration tool config file
                this.SerializeEIPCTConfig();

                //Serialize Clients Collection
                this.clientsSerializationFile = this.serFolderPath + "ClientsCollection_" + DateTime.Now.ToString("yyyyMMdd") + ".xml";
                // The file name carries the date as yyyyMMdd, so closing more than once on the
                // same day overwrites that day's file through File.Create.
                this.SerializeClientsInfos();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                logFromMainThread("Error encountered during serialization phase (" + ex.ToString() + ")", LogLevel.Error);
            }
            LogMessage(this.logger, "***-------------------------Application closed-----------------------------***", LogLevel.Info);
        }

        /// <summary>
        /// Walks every interface of type Ethernet and each of its IPv4 unicast addresses, adding
        /// one CAdapters entry per address to ListOfAdapters. The first address found is returned
        /// and its entry flagged as selected; with none found the result is an empty string. An
        /// adapter holding two IPv4 addresses yields two entries, and interface types other than
        /// Ethernet are not considered.
        /// </summary>
        private string GetEthNetworkInterfaceIP()
        {
            string IP = "";
            string ipAddressChkd = "";
            string adpDescrChkd = "";
            int countEth = 0;

            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // IPv6 and other address families are skipped.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            bool firstEthIfSel = false;
                            ipAddressChkd = ip.Address.ToString();
                            adpDescrChkd = adapter.Description;
                            logFromMainThread("Found Ethernet interface " + adpDescrChkd + ": " + ipAddressChkd, LogLevel.Info);

                            countEth++;
                            // Only the first match becomes the returned IP; later matches are
                            // listed without the selected flag.
                            if (countEth == 1)
                            {
                                IP = ipAddressChkd;
                                firstEthIfSel = true;
                            }
                            this.ListOfAdapters.Add(new CAdapters(adpDescrChkd, ipAddressChkd, firstEthIfSel));
                        }
                    }
                }
            }
            return IP;
        }

        /// <summary>
        /// Creates a fresh NetIdent master bound to the current AdapterIP and subscribes the three
        /// reply handlers before starting its thread, so events raised once the thread runs reach
        /// this window. Each call makes a new instance; StopNetIdentMaster disposes it.
        /// </summary>
        private void StartNetIdentMaster()
        {
            //Init NetIdent Master      
            cNetIdent = new clsNetIdent(AdapterIP);
            //Subscribe to NETIDENT events
            cNetIdent.NetIdentIdentifyReply += cNetIdent_IdentifyReply;
            cNetIdent.NetIdentSetAddrReply += cNetIdent_SetAddrReply;
            cNetIdent.NetIdentMasterKO += this.cNetIdent_MasterKO;

            //Start a new thread for NetIdent Master
            netIdentThread = new Thread(cNetIdent.StartNetIdentMaster);
            netIdentThread.Start();
            netIdentThread.IsBackground = true;

            logFromMainThread("NetIdent Master started on IP " + AdapterIP, LogLevel.Info);
        }

        /// <summary>
        /// Disposes the master and clears the reference, so a second call does nothing and later
        /// null checks see the master as stopped. It also restores the default status text.
        /// </summary>
        private void StopNetIdentMaster()
        {
            if (cNetIdent != null)
            {
                cNetIdent.Dispose();
                logFromMainThread("NetIdent Master stopped", LogLevel.Info);
                SetDefaultGeneralStatusTBox();
                cNetIdent = null;
            }
        }

        private void SetGeneralStatusTBox(string newStatus)
        {
            this.textBoxStatus.Text = newStatus;
        }

        /// <summary>
        /// Status text naming the adapter in use, restored after each scan or configuration ends.
        /// </summary>
        private void SetDefaultGeneralStatusTBox()
        {
            this.SetGeneralStatusTBox("Ethernet Adapter in use: " + AdapterIP);

        }

        /// <summary>
        /// Opens the settings dialog with the current values and copies the results back only when
        /// it reports bNewSettingsOK. The timeout is passed as a short, so a ushort above 32767
        /// would wrap: 40000 becomes -25536. The new values go into config in memory and reach disk
        /// when the window closes.
        /// </summary>
        private void btnGeneral_Settings_Click(object sender, RoutedEventArgs e)
        {
            GeneralSettingsWindow gsWnd = new GeneralSettingsWindow(SubnetMask, Gateway, (short)ScanSecsTimeout);
            gsWnd.Owner = this;
            gsWnd.ShowDialog();
            if (gsWnd.bNewSettingsOK == true)
            {
                SubnetMask = gsWnd.SubnetMaskSetting;
                Gateway = gsWnd.GatewaySetting;
                ScanSecsTimeout = (ushort)gsWnd.ScanSeconds;
                this.config.SetProperties(SubnetMask, Gateway, ScanSecsTimeout);
            }
        }

        private void btnScan_For_Devices_Click(object sender, RoutedEventArgs e)
        {
            this.ScanNetIdent();
        }

        private void btnChange_Device_Settings_Click(object sender, RoutedEventArgs e)
        {
            this.ConfigureDeviceSettings();
        }

        /// <summary>
        /// A double-click on a row takes the same configuration path as the Change Device Settings
        /// button.
        /// </summary>
        private void mouseListView_DoubleClick(object sender, RoutedEventArgs e)
        {
            this.ConfigureDeviceSettings();
        }

        /// <summary>
        /// Maps the selected device's Status to a message; values outside the three handled cases
        /// show UNKNOWN.
        /// </summary>
        private void menuShow_Device_Status_Click(object sender, RoutedEventArgs e)
        {
            string statString = "Device Status:\n\n";
            //Check if a client is selected
            if (this.listViewClients.SelectedItem != null)
            {
                int usrStatus = (this.listViewClients.SelectedItem as ClientDevices).Status;
                switch (usrStatus)
                {
                    case (int)CommonUtils.Status.NETIDENT_SCAN:
                        statString = statString + "Device retrieved by NetIdent Scan";
                        break;
                    case (int)CommonUtils.Status.SETTING_KO:
                        statString = statString + "Network settings configuration failed on device";
                        break;
                    case (int)CommonUtils.Status.STATIC_IP_OK:
                        statString = statString + "Network settings configuration successfully performed on device";
                        break;
                    default:
                        statString = statString + "UNKNOWN";
                        break;
                }
                MessageBox.Show(statString, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Select a device for Device Status display", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Marks as selected the adapter entry whose Text appears in the sender's ToString text,
        /// sets AdapterIP to that entry's address and unchecks the other entries. The match is a
        /// substring test, so if several entries match, AdapterIP ends with the last one's address;
        /// if none match, every entry is unchecked and AdapterIP keeps its value.
        /// </summary>
        private void menuAdapter_Click(object sender, RoutedEventArgs e)
        {
            string strTemp = sender.ToString();
            foreach (CAdapters list in ListOfAdapters)
            {
                //Get sender name
                if (strTemp.Contains(list.Text))
                {
                    //Get IP Address
                    list.SetIsChecked(true);
                    AdapterIP = list.IpAddress;
                }
                else
                {
                    //Other Item
                    list.SetIsChecked(false);
                }
            }
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow abWnd = new AboutWindow();
            abWnd.Owner = this;
            abWnd.ShowDialog();
        }

        /// <summary>
        /// Close raises the Closing event, so leaving through the menu also saves configuration and
        /// devices.
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Empties the device collection and clears the file-name part of the title; if removal
        /// fails, only a warning is logged. The view is refreshed in either case.
        /// </summary>
        private void ClearClientsList()
        {
            if (clients.RemoveAll() == true)
            {
                this.logFromMainThread("Devices collection cleared", LogLevel.Info);
                this.clientsSerializationFile = "";
                this.Title = CommonUtils.DEFAULT_MAIN_WINDOW_TITLE + this.clientsSerializationFile;
            }
            else
            {
                this.logFromMainThread("Unable to clear devices collection", LogLevel.Warn);
            }
            this.clientsView.Refresh();
        }

        /// <summary>
        /// Runs a full scan: start a master, clear the old list, send one identify request, and
        /// show a modal progress window started with ScanSecsTimeout. While ShowDialog blocks, the
        /// WPF dispatcher keeps processing, so replies passed in by cNetIdent_IdentifyReply fill
        /// the list during the wait. The master is stopped when the window closes, and the number
        /// of devices is reported.
        /// </summary>
        private void ScanNetIdent()
        {
            // The master binds to AdapterIP, so without an adapter nothing is started.
            if (!string.IsNullOrWhiteSpace(AdapterIP))
            {
                //Start NetIdent Master
                this.StartNetIdentMaster();

                // cNetIdent can already be null here if StopNetIdentMaster has cleared it, as
                // cNetIdent_MasterKO does.
                if (cNetIdent != null)
                {
                    // The list is emptied before the identify request goes out, so no reply to
                    // this scan can arrive into the old list.
                    this.ClearClientsList();

                    //Launch new window
                    ScanNetIdentProgressBar pbWindow = new ScanNetIdentProgressBar();
                    pbWindow.Owner = this;

                    //Send NetIdent Request
                    cNetIdent.SendNetIdentIdentifyReqMessage();
                    this.logFromMainThread("NetIdent Devices Scan started", LogLevel.Info);
                    this.SetGeneralStatusTBox("NetIdent Master is performing Devices Scan");
                    // The progress phase is started before ShowDialog, which blocks until the
                    // window closes.
                    pbWindow.StartPhase1(this.ScanSecsTimeout);
                    //Open Window Dialog 
                    pbWindow.ShowDialog();
                    //Scan is finished: close NetIdent Master
                    this.StopNetIdentMaster();

                    //Check if Clients GRID has been populated
                    if (this.clients.numOfClients > 0)
                    {
                        // numOfClients counts the whole collection, which was emptied before the
                        // request, so it equals the devices found by this scan.
                        this.logFromMainThread("Devices Scan complete. Number of Devices found: " + this.clients.numOfClients, LogLevel.Info);
                        this.SetGeneralStatusTBox("Devices Scan complete. Number of Devices found: " + this.clients.numOfClients);
                    }
                    else
                    {
                        this.logFromMainThread("Devices Scan complete: No Device found", LogLevel.Info);
                        this.SetGeneralStatusTBox("Devices Scan complete: No Device found");
                    }
                }
                else
                {
                    MessageBox.Show("NetIdent Master should be started ahead of performing the required action", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("No Ethernet adapter selected. Before taking any further actions check the PC Ethernet adapter settings and select a suitable adapter", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Asks one scanned device through NetIdent to take netIdentIPAddrToAssign, and reports
        /// whether it did. Success is seen when cNetIdent_SetAddrReply has set the client's
        /// IPAddressCurrent to the requested address by the time the progress window closes.
        /// Otherwise a ping of that address is the fallback. The master is stopped on every return
        /// path.
        /// </summary>
        private bool SetNetIdentIPAddress(ClientDevices clientToSet, string netIdentIPAddrToAssign)
        {
            bool retVal = false;

            //Start NetIdent Master
            this.StartNetIdentMaster();

            if (cNetIdent != null)
            {
                //store the IP address to be assigned on device NetIdent protocol current settings
                clientToSet.NetIdentIpAddress = IPAddress.Parse(netIdentIPAddrToAssign).GetAddressBytes();

                // NetIdentIpAddress was just set, so this in effect requires the Ethernet address,
                // serial number and device type to be present from an earlier scan of this device.
                if (clientToSet.NetIdentIpAddress != null && clientToSet.NetIdentEthernetAddress != null && clientToSet.NetIdentSerialNumber != null && clientToSet.NetIdentDeviceType != null)
                {
                    //Launch new window
                    SetNetIdentProgressBar pbWindow = new SetNetIdentProgressBar(netIdentIPAddrToAssign);
                    // The window is passed to the request call together with
                    // DEFAULT_NETIDENT_SETADDR_SECS_TIMEOUT, and the ShowDialog below blocks until
                    // it closes.
                    pbWindow.Owner = this;

                    //Send NetIdent Request
                    cNetIdent.SendNetIdentSetIpAddressReqMessage(clientToSet.NetIdentIpAddress, clientToSet.NetIdentEthernetAddress, clientToSet.NetIdentSerialNumber, clientToSet.NetIdentDeviceType, CommonUtils.DEFAULT_NETIDENT_SETADDR_SECS_TIMEOUT, pbWindow);

                    //Open Window Dialog 
                    pbWindow.ShowDialog();

                    //Check if reply received
                    if (clientToSet.IPAddressCurrent.Equals(netIdentIPAddrToAssign))
                    {
                        logFromMainThread("NetIdent address assignment reply OK (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Info);
                        retVal = true;
                    }
                    else
                    {
                        //second chance - ping device            
                        if (CommonUtils.CheckIPAlive(netIdentIPAddrToAssign) == true)
                        {
                            // A device that answers ping at the new address is accepted, and its
                            // current IP is updated here because no reply handler did it.
                            clientToSet.SetIPAddressCurrent(netIdentIPAddrToAssign);
                            clientToSet.SetModDateAndTime(DateTime.Now);
                            logFromMainThread("NetIdent address assignment reply not received. But device pingable (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Warn);
                            this.logFromExternalThread("Updated client current IP address: " + clientToSet.IPAddressCurrent, LogLevel.Info);
                            retVal = true;
                        }
                        else
                        {
                            logFromMainThread("NetIdent address assignment reply not received and device not pingable (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Warn);
                            MessageBox.Show("Unable to complete NetIdent IP address assignment for the selected device. No assignment confirmation received. Try again later", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            retVal = false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Unable to perform NetIdent IP address setting for the selected device. Device information missing. Launch \"Scan For Devices\" first to gather the required information", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("NetIdent Master should be started ahead of performing the required action", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Runs for every outcome; when cNetIdent is already null, StopNetIdentMaster does
            // nothing.
            this.StopNetIdentMaster();
            return retVal;
        }

        /// <summary>
        /// Writes the client's target IPAddress, SubnetMask and Gateway through EtherNet/IP,
        /// addressing the device at IPAddressCurrent, the provisional address set by
        /// SetNetIdentIPAddress. Three request and response stages run in order: read configuration
        /// control, set static IP mode, read the TCP/IP interface; only then is the set-interface
        /// request sent. Each stage polls GetDataSize on the UI thread. True is returned once the
        /// final request is sent; no reply to it is awaited.
        /// </summary>
        private bool SetEthernetIPSettings(ClientDevices clientToSet)
        {
            bool retVal = false;
            // Poll counter, set back to 0 after every wait so each stage gets the full
            // ETHERNET_IP_MAX_READ_ATTEMPTS budget.
            int tmoCounter = 0;

            //Prepare
            this.objEthernetIP.ReclaimHosts(AdapterIP);

            //Set EthernetIP obj properties
            this.objEthernetIP.IPAddress = clientToSet.IPAddressCurrent;
            // A device that does not answer ping gets no EtherNet/IP traffic, and the method
            // returns false.
            if (CommonUtils.CheckIPAlive(this.objEthernetIP.IPAddress))
            {
                //Send NetIdent getconfiguration command to check device capability
                this.objEthernetIP.SendUCMMTCPIPGetConfigurationControlReq();
                //Wait while a the RESPONSE packet is received
                while (this.objEthernetIP.GetDataSize() < CEthernetIP.CONF_CONTROL_RESPONSE_BYTES && tmoCounter < CommonUtils.ETHERNET_IP_MAX_READ_ATTEMPTS)
                {
                    // The worst-case wait per stage is attempts times sleep; with 10 attempts of
                    // 100 ms the window would block for about one second.
                    Thread.Sleep(CommonUtils.ETHERNET_IP_SLEEP_MSEC);
                    tmoCounter++;
                    logFromMainThread("Ethernet/IP RESPONSE packet not received yet (GetConfigurationControlReq). Attempt n. " + tmoCounter, LogLevel.Warn);
                }
                tmoCounter = 0;

                // The exact size is required: a reply still short after the last attempt, or a
                // longer one, ends the process as a failure.
                if (this.objEthernetIP.GetDataSize() == CEthernetIP.CONF_CONTROL_RESPONSE_BYTES)
                {
                    //Enable STATIC IP ADDRESS disabling DHCP and BOOTP clients
                    bool bSent = this.objEthernetIP.SendUCMMTCPIPSetConfigurationControlReq(CEthernetIP.MODE_STATIC_IP);
                    //Check if REQUEST packet sent successfully
                    if (bSent == true)
                    {
                        //Wait while a the RESPONSE packet is received
                        while (this.objEthernetIP.GetDataSize() < CEthernetIP.SET_PACKETS_RESPONSE_BYTES && tmoCounter < CommonUtils.ETHERNET_IP_MAX_READ_ATTEMPTS)
                        {
                            Thread.Sleep(CommonUtils.ETHERNET_IP_SLEEP_MSEC);
                            tmoCounter++;
                            logFromMainThread("Ethernet/IP RESPONSE packet not received yet (SetConfigurationControlReq). Attempt n. " + tmoCounter, LogLevel.Warn);
                        }
                        tmoCounter = 0;

                        // The set-configuration reply must be exactly 1 byte, and its value is
                        // checked against ETH_IP_RESP_PACK_OK below.
                        if (this.objEthernetIP.GetDataSize() == CEthernetIP.SET_PACKETS_RESPONSE_BYTES)
                        {
                            //Read response
                            if (this.objEthernetIP.GetRespDataByte() == CommonUtils.ETH_IP_RESP_PACK_OK)
                            {
                                // From here the device is in static mode, and ModDateAndTime is
                                // stamped even if the interface stages below fail.
                                logFromMainThread("Static IP Mode enabling performed. SetConfigurationControl REQUEST packet successfully sent", LogLevel.Info);

                                //Update ModDateTime tag
                                clientToSet.SetModDateAndTime(DateTime.Now);

                                //Reset Data
                                this.objEthernetIP.ResetData();
                                //Request the current TCP/IP interface settings
                                this.objEthernetIP.SendUCMMTCPIPGetInterfaceReq();
                                //Wait while a the RESPONSE packet is received
                                while (this.objEthernetIP.GetDataSize() < CEthernetIP.TCP_IP_INTERFACE_RESPONSE_MIN_BYTES && tmoCounter < CommonUtils.ETHERNET_IP_MAX_READ_ATTEMPTS)
                                {
                                    Thread.Sleep(CommonUtils.ETHERNET_IP_SLEEP_MSEC);
                                    tmoCounter++;
                                    logFromMainThread("Ethernet/IP RESPONSE packet not received yet (GetInterfaceReq). Attempt n. " + tmoCounter, LogLevel.Warn);
                                }
                                tmoCounter = 0;

                                // The interface reply only has a minimum length, so any size at or
                                // above it is accepted.
                                if (this.objEthernetIP.GetDataSize() >= CEthernetIP.TCP_IP_INTERFACE_RESPONSE_MIN_BYTES)
                                {
                                    //Set IP ADDRESS, NETWORK MASK and GATEWAY
                                    bool bSent2 = this.objEthernetIP.SendUCMMTCPIPSetInterfaceReq(clientToSet.IPAddress, clientToSet.SubnetMask, clientToSet.Gateway);
                                    //Check if REQUEST packet sent successfully
                                    if (bSent2 == true)
                                    {
                                        // IPAddressCurrent is set to the target as soon as the
                                        // request is sent; nothing after this confirms the device
                                        // took the address.
                                        clientToSet.SetIPAddressCurrent(clientToSet.IPAddress);
                                        clientToSet.SetModDateAndTime(DateTime.Now);
                                        retVal = true;
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Problems encountered assigning device network settings.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        logFromMainThread("Problems encountered assigning device network settingss. Error in building or sending SetInterface REQUEST packet.", LogLevel.Error);
                                    }
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Problems retreiving device TCP/IP settings via Ethernet/IP. Unable to complete device network settings change. Try again later.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    logFromMainThread("Problems retreiving device TCP/IP settings via Ethernet/IP, unable to complete device network settings change, " + "TCP_IP_INTERFACE_RESPONSE_MIN_BYTES not as expected: " + this.objEthernetIP.GetDataSize(), LogLevel.Error);
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Problems enabling STATIC IP Mode. Ethernet/IP error response.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                logFromMainThread("Problems enabling STATIC IP Mode. Ethernet/IP error response.", LogLevel.Warn);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Problems enabling STATIC IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            logFromMainThread("Problems enabling STATIC IP Mode, " + "SET_CONF_CONTROL_RESPONSE_BYTES not as expected: " + this.objEthernetIP.GetDataSize(), LogLevel.Warn);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Problems enabling STATIC IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        logFromMainThread("Problems enabling STATIC IP Mode. Error in sending SetConfigurationControl REQUEST packet", LogLevel.Warn);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Problems enabling Static IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    logFromMainThread("Problems enabling Static IP Mode, " + "GET_CONF_CONTROL_RESPONSE_BYTES not as expected: " + this.objEthernetIP.GetDataSize(), LogLevel.Error);
                }

                //Reset result
                this.objEthernetIP.ResetData();
            }
            else
            {
                // The message shows objEthernetIP.IPAddress, which is the provisional address that
                // was tried.
                System.Windows.MessageBox.Show("Device with MAC address " + clientToSet.EthAddress + " not reachable on IP address " + this.objEthernetIP.IPAddress + ". Try again later.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return retVal;
        }

        /// <summary>
        /// Order matters: the device first gets a provisional address in the adapter's range via
        /// NetIdent, and the EtherNet/IP stage then reaches it through that address to write the
        /// permanent settings. Every failure path marks the client Status.SETTING_KO.
        /// </summary>
        private void SetClientSettings(ClientDevices clientToSet)
        {
            //Set Wait cursor
            CommonUtils.ChangeMouseCursor(Cursors.Wait);
            // The status text stays until SetDefaultGeneralStatusTBox runs at the end of this
            // method.
            this.SetGeneralStatusTBox("Device configuration process in progress");

            // A device whose current IP is empty or equals DEFAULT_ZERO_ADDRESS is rejected before
            // any network traffic.
            if (!string.IsNullOrWhiteSpace(clientToSet.IPAddressCurrent) && !clientToSet.IPAddressCurrent.Equals(CommonUtils.DEFAULT_ZERO_ADDRESS))
            {
                //Find an available IP address to assign to the device provisionally via NetIdent
                string newProvIpAddress = this.GetAvailableIpAddress(AdapterIP);
                // The address is logged before the empty check, so a failed search logs a blank
                // address.
                this.logFromMainThread("Available IP address found for NetIdent address assignment:" + newProvIpAddress, LogLevel.Info);
                if (!string.IsNullOrWhiteSpace(newProvIpAddress))
                {
                    //Restore default cursor
                    CommonUtils.ChangeMouseCursor(null);
                    // The cursor was restored first because SetNetIdentIPAddress shows a modal
                    // window and may show message boxes.
                    if (this.SetNetIdentIPAddress(clientToSet, newProvIpAddress) == true)
                    {
                        //Set Wait cursor
                        CommonUtils.ChangeMouseCursor(Cursors.Wait);
                        //Set IP address using Ethernet/IP
                        if (this.SetEthernetIPSettings(clientToSet) == true)
                        {
                            this.logFromMainThread("Ethernet/IP device settings assignment OK (" + clientToSet.EthAddress + ":" + clientToSet.IPAddress + ")", LogLevel.Info);
                            clientToSet.SetStatus((int)CommonUtils.Status.STATIC_IP_OK);
                        }
                        else
                        {
                            this.logFromMainThread("Ethernet/IP device settings assignment failed (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                            clientToSet.SetStatus((int)CommonUtils.Status.SETTING_KO);
                        }
                    }
                    else
                    {
                        this.logFromMainThread("NetIdent IP address assignment failed (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                        clientToSet.SetStatus((int)CommonUtils.Status.SETTING_KO);
                    }

                }
                else
                {
                    MessageBox.Show("Unable to find an available IP address to assign to the device provisionally via NetIdent", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.logFromMainThread("Unable to find an available IP address to assign to the device provisionally via NetIdent (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                    clientToSet.SetStatus((int)CommonUtils.Status.SETTING_KO);
                }
            }
            else
            {
                MessageBox.Show("NetIdent address assignment is not allowed on devices with no valid IP address assigned yet", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.logFromMainThread("NetIdent address assignment is not allowed on devices with no valid IP address assigned yet (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                clientToSet.SetStatus((int)CommonUtils.Status.SETTING_KO);
            }

            // These run on every path, after the client's status has been set, so the list shows
            // the new status with the sort reapplied.
            this.SetDefaultGeneralStatusTBox();
            this.clientsView.Refresh();

            //Restore default cursor
            CommonUtils.ChangeMouseCursor(null);
        }

        /// <summary>
        /// Opens the client settings dialog for the selected device, passing the collection and the
        /// default mask and gateway. If the dialog confirms, the new address, mask and gateway are
        /// stored on the client before SetClientSettings runs, because SetEthernetIPSettings reads
        /// them from the client. They stay stored even when the configuration then fails.
        /// </summary>
        private void ConfigureDeviceSettings()
        {
            //Check if a client is selected
            if (this.listViewClients.SelectedItem != null)
            {
                ClientDevices clientToMod = this.listViewClients.SelectedItem as ClientDevices;
                ClientSettingsWindow csWnd = new ClientSettingsWindow(clientToMod, this.clients, SubnetMask, Gateway);
                csWnd.Owner = this;
                csWnd.ShowDialog();
                if (csWnd.bNewSettingsOK == true)
                {
                    clientToMod.SetIPAddress(csWnd.IpAddressSetting);
                    clientToMod.SetSubnetMask(csWnd.SubnetMaskSetting);
                    clientToMod.SetGateway(csWnd.GatewaySetting);
                    clientToMod.SetModDateAndTime(DateTime.Now);
                    this.SetClientSettings(clientToMod);
                    this.clientsView.Refresh();
                }
            }
            else
            {
                MessageBox.Show("Select a device for Device Configuration", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Handles one identify reply. A reply with an unexpected magic cookie is only logged;
        /// missing validity flags give warnings, but the reply is still used. A MAC not yet in the
        /// collection is added through InsertClient on the UI thread, while a known MAC has its
        /// current IP, modification time and NetIdent data refreshed. Logging and the view refresh
        /// go through the dispatcher because the handler is raised by the master.
        /// </summary>
        public void cNetIdent_IdentifyReply(cNetIdentStruct d_NetIdent)
        {
            if (d_NetIdent.dData.MagicCookie.Equals(CommonUtils.NETIDENT_MAGIC_COOKIE))
            {
                this.logFromExternalThread("Received IDENTIFY REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_DEVICE_TYPE) == 0)
                    this.logFromExternalThread("WARNING: flag Device Type not set as valid", LogLevel.Warn);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_SERIAL_NUMBER) == 0)
                    this.logFromExternalThread("WARNING: flag Serial Number not set as valid", LogLevel.Warn);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_ETHERNET_ADDRESS) == 0)
                    this.logFromExternalThread("WARNING: flag Ethernet Address not set as valid", LogLevel.Warn);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_IP_ADDRESS) == 0)
                    this.logFromExternalThread("WARNING: flag IP Address not set as valid", LogLevel.Warn);

                //Insert in collection
                if (this.clients.NewClient(d_NetIdent.dData.DevEthAddress) == true)
                {
                    //New client
                    if (this.InsertClient(d_NetIdent.dData.DevEthAddress, d_NetIdent.dData.DevIpAddress, d_NetIdent.dData.DevName,d_NetIdent.dStruct))
                        this.logFromExternalThread("New NetIdent client (MAC:" + d_NetIdent.dData.DevEthAddress + ", IP:" + d_NetIdent.dData.DevIpAddress + ") inserted in collection. Up-to-date number of clients: " + this.clients.numOfClients, LogLevel.Info);
                    else
                        this.logFromExternalThread("Unable to insert in collection new NetIdent client with MAC address " + d_NetIdent.dData.DevEthAddress, LogLevel.Warn);
                }
                else
                {
                    //Client already in collection, just update info
                    this.logFromExternalThread("Client already in collection: " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                    // If no client is found for the MAC, the reply has no effect beyond the log
                    // line above.
                    ClientDevices curClient = this.clients.GetClientFromMacAddr(d_NetIdent.dData.DevEthAddress);
                    if (curClient != null)
                    {
                        curClient.SetIPAddressCurrent(d_NetIdent.dData.DevIpAddress);
                        curClient.SetModDateAndTime(DateTime.Now);
                        curClient.SetNetIdentInfos(d_NetIdent.dStruct);
                        this.logFromExternalThread("Updated client current IP address: " + curClient.IPAddressCurrent, LogLevel.Info);
                    }
                }
                // The refresh reapplies the Status and date sort after an insert or update.
                this.refreshViewFromExternalThread();
            }
            else
            {
                this.logFromExternalThread("Received IDENTIFY REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress + " with unexpected MAGIC COOKIE field (" + d_NetIdent.dData.MagicCookie + ")", LogLevel.Warn);
            }
        }

        /// <summary>
        /// Records a set-address reply: the matching client's IPAddressCurrent becomes the address
        /// the device reports. SetNetIdentIPAddress compares that value with the requested address
        /// after its progress window closes. Unknown MACs and unexpected cookies are only logged.
        /// </summary>
        public void cNetIdent_SetAddrReply(cNetIdentStruct d_NetIdent)
        {
            if (d_NetIdent.dData.MagicCookie.Equals(CommonUtils.NETIDENT_MAGIC_COOKIE))
            {
                this.logFromExternalThread("Received SET IP ADDRESS REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_ETHERNET_ADDRESS) == 0)
                    this.logFromExternalThread("WARNING: flag Ethernet Address not set as valid", LogLevel.Warn);
                if ((d_NetIdent.dData.Flags & CommonUtils.NID_FLAG_IP_ADDRESS) == 0)
                    this.logFromExternalThread("WARNING: flag IP Address not set as valid", LogLevel.Warn);

                //update current value in collection
                ClientDevices curClient = this.clients.GetClientFromMacAddr(d_NetIdent.dData.DevEthAddress);
                if (curClient != null)
                {
                    curClient.SetIPAddressCurrent(d_NetIdent.dData.DevIpAddress);
                    curClient.SetModDateAndTime(DateTime.Now);
                    curClient.SetNetIdentInfos(d_NetIdent.dStruct);
                    this.logFromExternalThread("Updated client current IP address: " + curClient.IPAddressCurrent, LogLevel.Info);
                }
                else
                {
                    this.logFromExternalThread("Received SET IP ADDRESS REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress + " not found in the collection", LogLevel.Warn);
                }

                this.refreshViewFromExternalThread();
            }
            else
            {
                this.logFromExternalThread("Received SET IP ADDRESS REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress + " with unexpected MAGIC COOKIE field (" + d_NetIdent.dData.MagicCookie + ")", LogLevel.Warn);
            }
        }

        /// <summary>
        /// Reports that the master could not run. All the work is moved to the UI thread, where
        /// StopNetIdentMaster disposes and clears cNetIdent and the user is warned.
        /// </summary>
        public void cNetIdent_MasterKO()
        {
            SimpleDelegate sd = delegate ()
            {
                this.logFromExternalThread("Unable to run NetIdent Master on IP " + AdapterIP, LogLevel.Warn);
                //Restore buttons status
                this.StopNetIdentMaster();
                this.SetGeneralStatusTBox("Unable to run NetIdent Master on IP " + AdapterIP);
                MessageBox.Show("Unable to run NetIdent Master on IP " + AdapterIP, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.clientsView.Refresh();
            };
            // Invoke is synchronous, so the raising thread waits until the message box is
            // dismissed and the view refreshed.
            this.Dispatcher.Invoke(sd, new object[0]);
        }

        public string GetAvailableIpAddress(string adaptIp)
        {
            string retIp = "";
            string checkIp;
            string ipBase = CommonUtils.GetProvisionalIPBase(adaptIp);

            // The loop starts at 1 and ends before 255, so host numbers 0 and 255 are not tried.
            for (int i = 1; i < 255; i++)
            {
                //Set the IP address to assign
                checkIp = ipBase + i.ToString();

                //Check if the IP is already assigned to another device
                if (this.clients.IsIPUsed(checkIp) == true)
                {
                    continue;
                }

                //Check if the IP is used by the adapter
                if (checkIp.Equals(adaptIp))
                {
                    continue;
                }

                //Ping the IP to check if it is already used by another device
                //An IP not found on the list and not pingable may be a valid IP
                if (CommonUtils.CheckIPAlive(checkIp) == false)
                {
                    // No ping answer is taken to mean the address is free; a device that ignores
                    // ping would still be chosen.
                    retIp = checkIp;
                    break;
                }
            }
            return retIp;
        }

        /// <summary>
        /// Writes the whole clients collection as XML to clientsSerializationFile, replacing any
        /// existing file; any exception is logged and gives false.
        /// </summary>
        private bool SerializeClientsInfos()
        {
            bool retVal = false;

            //Serialization of current clients
            try
            {//Create a new file
                FileStream fs = File.Create(this.clientsSerializationFile);

                //Serialize the IP data into the file.
                this.clientsSerializer.Serialize(fs, this.clients);

                //Close the file.
                fs.Close();

                logFromMainThread("Clients info successfully saved in serialization file " + this.clientsSerializationFile, LogLevel.Info);
                retVal = true;
            }
            catch (Exception e)
            {
                logFromMainThread("Error encountered performing serialization of file " + this.clientsSerializationFile + " (" + e.ToString() + ").", LogLevel.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Loads config from CONFIGURATION_FILE in the configuration folder. It returns false with
        /// config unchanged when the file is missing or cannot be parsed, and the constructor then
        /// builds defaults.
        /// </summary>
        private bool DeserializeEIPCTConfig()
        {
            bool retVal = false;
            string path2Open = this.confFolderPath + CommonUtils.CONFIGURATION_FILE;

            if (File.Exists(path2Open))
            {
                try
                {
                    //Open the serialization file; disposed on leaving the try, also when it throws
                    using StreamReader reader = new StreamReader(path2Open);

                    //Deserialize
                    this.config = (EIPCTConfig)this.configSerializer.Deserialize(reader);
                    // Close runs before the using declaration disposes the reader at the end of
                    // the try block, and disposing an already closed StreamReader has no further
                    // effect.
                    reader.Close();
                    retVal = true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                    logFromMainThread("Error encountered opening " + path2Open + " (" + e.ToString() + ").", LogLevel.Error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Saves config to the same path DeserializeEIPCTConfig reads, so this session's settings
        /// become the next start's values; any exception is logged and gives false.
        /// </summary>
        private bool SerializeEIPCTConfig()
        {
            bool retVal = false;
            string path = this.confFolderPath + CommonUtils.CONFIGURATION_FILE;

            try
            {//Create a new file
                FileStream fs = File.Create(path);

                //Serialize the IP data into the file.
                this.configSerializer.Serialize(fs, this.config);

                //Close the file.
                fs.Close();

                logFromMainThread("Default configurations successfully saved in serialization file " + path, LogLevel.Info);
                retVal = true;
            }
            catch (Exception ex)
            {
                logFromMainThread("Error encountered performing serialization of file " + path + " (" + ex.ToString() + ").", LogLevel.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Adds a device on the UI thread. The delegate inserts it with the current SubnetMask and
        /// Gateway, attaches its NetIdent data and brings the window to the front. bResult is
        /// captured by the delegate and read after Invoke returns, which works because Invoke waits
        /// for the delegate to finish. The result is false if the collection refuses the MAC or the
        /// new entry cannot be found again.
        /// </summary>
        public bool InsertClient(string MacId, string IpAddr, string DevName, cNetIdentStruct.NetIdentStruct netIdSt)
        {
            bool bResult = false;

            SimpleDelegate sd = delegate ()
            {
                bResult = this.clients.InsertClientNetIdent(MacId, IpAddr, SubnetMask, Gateway, DevName);
                if (bResult == true)
                {
                    //Assign NetIdent infos
                    ClientDevices curItem = this.clients.GetClientFromMacAddr(MacId);
                    if (curItem != null)
                    {
                        curItem.SetNetIdentInfos(netIdSt);
                    }
                    else
                    {
                        bResult = false;
                    }
                    if (bResult == true)
                    {
                        //Brings to front
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                    }
                }
            };
            this.Dispatcher.Invoke(sd, new object[0]);

            return bResult;
        }

        //Refresh list view from non main thread
        public void refreshViewFromExternalThread()
        {
            SimpleDelegate sd = delegate ()
            {
                //Refresh Grid View
                this.clientsView.Refresh();
            };
            // Invoke blocks the calling thread until the refresh has run on the UI thread.
            this.Dispatcher.Invoke(sd, new object[0]);
        }

        //Write log from non main thread
        public void logFromExternalThread(string stringToLog, LogLevel level = LogLevel.Trace)
        {
            // LogMessage runs on the UI thread and the caller waits for it; called from the UI
            // thread itself, Dispatcher.Invoke runs the delegate directly.
            SimpleDelegate sd = delegate ()
            {
                LogMessage(this.logger, stringToLog, level);
            };
            this.Dispatcher.Invoke(sd, new object[0]);
        }

        /// <summary>
        /// Logs directly on the calling thread; without a level the message goes out at Trace.
        /// </summary>
        public void logFromMainThread(string stringToLog, LogLevel level = LogLevel.Trace)
        {
            LogMessage(this.logger, stringToLog, level);
        }

        /// <summary>
        /// Forwards to the logger method for the given level; a null logger, or a level outside the
        /// six handled cases, writes nothing.
        /// </summary>
        protected void LogMessage(NLogLogger logger, string strMsg, LogLevel level = LogLevel.Trace)
        {
            if (logger != null)
            {
                switch (level)
                {
                    case LogLevel.Fatal:
                        logger.Fatal(strMsg);
                        break;
                    case LogLevel.Error:
                        logger.Error(strMsg);
                        break;
                    case LogLevel.Warn:
                        logger.Warn(strMsg);
                        break;
                    case LogLevel.Info:
                        logger.Info(strMsg);
                        break;
                    case LogLevel.Debug:
                        logger.Debug(strMsg);
                        break;
                    case LogLevel.Trace:
                        logger.Trace(strMsg);
                        break;
                }
            }
        }

        /// <summary>
        /// Calls with only a logger and a message resolve here, not to the overload above, because
        /// C# prefers the candidate that needs no default argument; such calls therefore log at
        /// Info, not Trace.
        /// </summary>
        private void LogMessage(NLogLogger logger, string szMessage)
        {
            this.LogMessage(logger, szMessage, LogLevel.Info);
        }


    }
}

/*
 * Drives a WPF tool that finds devices on the local Ethernet segment through a NetIdent master and
 * then rewrites their network settings over Ethernet/IP. Startup checks that no other instance is
 * running, loads or creates the default settings from an XML file under the user's Personal
 * folder, and picks the first IPv4 Ethernet adapter. A scan or a configuration starts a NetIdent
 * master on its own thread and blocks in a modal progress dialog while reply handlers marshal
 * their work onto the UI thread; the master is stopped once the dialog closes. Configuring a
 * device first moves it to a free provisional address via NetIdent, then sends Ethernet/IP
 * requests for static mode and the new address. On close the defaults and the discovered device
 * collection are written back to XML.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using NSharp.Core.Logging;


namespace SeldeBex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // clients collection instance
        private ClientsCollection clients;

        // serializers
        public XmlSerializer clientsSerializer;
        /// <summary>
        /// Both serializers are created in the constructor, and only for the first instance; one
        /// handles the defaults file, the other the per-day device collection file.
        /// </summary>
        public XmlSerializer configSerializer;

        // default settings loaded from config file or assigned (if config file absent or deserialization failed) due to default EIPCT behavior
        public string MacMask;
        /// <summary>
        /// AdapterIP holds the IPv4 address of the adapter in use and is empty when none was found;
        /// ScanNetIdent refuses to run when it is empty, and the provisional address search starts
        /// from it. SubnetMask and Gateway are the defaults handed to newly found devices and to
        /// the settings dialogs.
        /// </summary>
        public string AdapterIP, SubnetMask, Gateway;
        /// <summary>
        /// Filled at startup with one entry per IPv4 address on each Ethernet interface; only the
        /// first entry starts checked, and the adapter menu handler moves the check.
        /// </summary>
        public List<CAdapters> ListOfAdapters { get;  set; }
        /// <summary>
        /// Seconds given to the scan progress dialog; 5 when no saved configuration could be read.
        /// </summary>
        public ushort ScanSecsTimeout;
        /// <summary>
        /// Non-null only between StartNetIdentMaster and StopNetIdentMaster; the handlers it calls
        /// route their UI work through the Dispatcher.
        /// </summary>
        private clsNetIdent cNetIdent;
        private Thread netIdentThread = null;
        /// <summary>
        /// Holds the persisted defaults: read from EIPCTConfig.xml or built from the fallback
        /// values, updated whenever the general settings dialog is accepted, and written back on
        /// close.
        /// </summary>
        private EIPCTConfig config;

        // UI general variables
        public CollectionView clientsView;
        /// <summary>
        /// Ethernet/IP channel created once with the startup adapter address; SetEthernetIPSettings
        /// retargets it to the adapter and device in use before each configuration.
        /// </summary>
        private CEthernetIP objEthernetIP;
        /// <summary>
        /// Empty until the window closes, when it becomes a per-day file name; ClearClientsList
        /// resets it to empty, and the window title includes it.
        /// </summary>
        public string clientsSerializationFile;
        /// <summary>
        /// Both folders sit under the user's Personal folder and are created at startup if absent.
        /// </summary>
        public string confFolderPath, serFolderPath;

        //logging
        NLogLogger logger = null;

        /// <summary>
        /// WPF main window class constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window, so its public members such as
            // ListOfAdapters can be bound.
            DataContext = this;

            // check if another instance of application is running, in case don't let it start
            Process thisProc = Process.GetCurrentProcess();

            // initial values
            clientsSerializationFile = "";
            // The title is set before the instance check so both branches show it; the file name
            // part is still empty at this point.
            this.Title = "EIP Configuration Tool *** " + clientsSerializationFile;

            // The count includes this process, so 1 means no other process with the same name
            // exists; 2 or more leads to the warning and shutdown branch.
            if (Process.GetProcessesByName(thisProc.ProcessName).Length <= 1)
            {
                // used to perform default actions on application closing event 
                Application.Current.MainWindow.Closing += new CancelEventHandler(this.MainWindow_Closing);

                // initial deserializer
                clientsSerializer = new XmlSerializer(typeof(ClientsCollection));
                configSerializer = new XmlSerializer(typeof(EIPCTConfig));

                // initialize logging module
                this.logger = new NLogLogger("LogEIPConfigurationTool");
                // The logger is created before the later steps so their log calls are not dropped;
                // LogMessage ignores a null logger.
                this.LogMessage(logger, "***-------------------------Application started----------------------------***", LogLevel.Info);

                // initialize the collection of clients
                clients = new ClientsCollection();

                // initialize the collection of adapters
                this.ListOfAdapters = new List<CAdapters>();

                // initialize list view for clients collection with data bind
                ResetListView();

                // test default configuration folders and retreive default config values
                confFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EIPCT\\config\\";
                serFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EIPCT\\serialization\\";
                // CreateDirectory does nothing when the folder already exists, so every start can
                // call it; the config file can only be read after these paths are set.
                Directory.CreateDirectory(confFolderPath);
                Directory.CreateDirectory(serFolderPath);
                // On success config already holds the loaded object, so its defaults are copied
                // into the window fields.
                if (DeserializeEIPCTConfig())
                {
                    SubnetMask = config.DefaultSubnetMask;
                    Gateway = config.DefaultGateway;
                    ScanSecsTimeout = config.DefaultScanSecsTimeout;
                }
                else
                {
                    // Reached when the file is missing or could not be read; config is rebuilt
                    // from the fallback values so that it is not null when SerializeEIPCTConfig
                    // writes it on close.
                    config = new EIPCTConfig();
                    SubnetMask = "255.255.255.0";
                    Gateway = "0.0.0.0";
                    ScanSecsTimeout = 5;
                    config.SetProperties(SubnetMask, Gateway, ScanSecsTimeout);
                }
                
                // get adapter Ethernet IP address
                AdapterIP = GetEthNetworkInterfaceIP();
                // An empty string means no Ethernet interface reported an IPv4 address; the user
                // is warned and the application is asked to shut down.
                if (string.IsNullOrWhiteSpace(AdapterIP))
                {
                    SetGeneralStatusTBox("No Ethernet interface found on application startup");
                    this.logFromMainThread("No Ethernet interface found on application startup", LogLevel.Warn);
                    MessageBox.Show("No Ethernet interface found: before taking any further actions check the PC Ethernet adapter settings, then restart the program", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Application.Current.Shutdown();
                }
                else
                {
                    this.logFromMainThread("Ethernet Adapter in use: " + AdapterIP, LogLevel.Info);
                    SetDefaultGeneralStatusTBox();
                }

                // Built with the address found at startup; the NetIdent master and the Ethernet/IP
                // steps read AdapterIP again each time, so a later adapter selection still takes
                // effect.
                objEthernetIP = new CEthernetIP(AdapterIP);

                // get version
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // FileVersion is read from the version resource of the running assembly file and
                // is only logged.
                string version = versionInfo.FileVersion;

                imageEIP.Source = new BitmapImage(new Uri("images/imageEIPCT.jpg", UriKind.Relative));
                
                this.logFromMainThread("APP VERSION TYPE: Anonymous Company version " + version, LogLevel.Info);
            }
            else
            {
                // Second-instance branch: nothing else is initialised, not even the logger, so log
                // calls made by this window do nothing.
                MessageBox.Show("Another istance of this application (" + thisProc.ProcessName + ") is already running. Close it before launching the application again", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Binds the list view to the clients collection and sorts by Status ascending, then by
        /// insertion time descending, so within each status the newest device comes first; with
        /// statuses 0, 1 and 2, scanned devices sit above failed ones, which sit above configured
        /// ones.
        /// </summary>
        public void ResetListView()
        {
            listViewClients.ItemsSource = clients.clientItems;
            clientsView = (CollectionView)CollectionViewSource.GetDefaultView(listViewClients.ItemsSource);
            clientsView.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Ascending));
            clientsView.SortDescriptions.Add(new SortDescription("InsDateAndTime", ListSortDirection.Descending));
            clientsView.Refresh();
        }

        /// <summary>
        /// Event for operations to do on main window closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // serialization of configuration and clients collection
            try
            {
                // Defaults are saved before the device collection, so a failure in the collection
                // step still leaves the config file written.
                SerializeEIPCTConfig();
                // The name carries only today's date, so a second close on the same day rewrites
                // the same file and the later collection replaces the earlier one.
                clientsSerializationFile = serFolderPath + "ClientsCollection_" + DateTime.Now.ToString("yyyyMMdd") + ".xml";
                this.SerializeClientsInfos();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                this.logFromMainThread("Error encountered during serialization phase (" + ex.ToString() + ")", LogLevel.Error);
            }
            // Logged outside the try so the closing marker is written whether or not saving
            // failed.
            this.LogMessage(logger, "***-------------------------Application closed-----------------------------***", LogLevel.Info);
        }

        /// <summary>
        /// Collects the ethernet adapters and returns the IP address of the first one
        /// </summary>
        /// <returns></returns>
        private string GetEthNetworkInterfaceIP()
        {
            // Returns the first IPv4 address of the first Ethernet interface, in the order
            // NetworkInterface reports them, or an empty string when there is none; every address
            // found is also appended to ListOfAdapters.
            string configNetwIP = "";
            string adapterIP = "";
            string adapterDescription = "";
            int ethIndex = 0;
            bool bIsChecked;

            // Only interfaces of type Ethernet are examined; wireless and loopback types fail this
            // test.
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // Note that a given network interface can have multiple addresses
                    foreach (UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses count; an interface with two IPv4 addresses yields
                        // two adapter entries and increments ethIndex twice.
                        if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            bIsChecked = false;
                            adapterIP = addrInfo.Address.ToString();
                            adapterDescription = netInterface.Description;
                            this.logFromMainThread("Found Ethernet interface " + adapterDescription + ": " + adapterIP.ToString(), LogLevel.Info);

                            // actions to be done only on FIRST ETherNet interface found
                            if (ethIndex == 0)
                            {
                                // Only the first match becomes the returned address and the
                                // checked entry, because ethIndex counts addresses, not
                                // interfaces.
                                configNetwIP = adapterIP;
                                bIsChecked = true;
                            }
                            // add it to aapter list
                            ListOfAdapters.Add(new CAdapters(adapterDescription, adapterIP, bIsChecked));

                            ethIndex++;
                        }
                    }
                }
            }
            return configNetwIP;
        }

        /// <summary>
        /// Creates a fresh NetIdent master on the current AdapterIP, wires its three events to the
        /// handlers in this window and runs its loop on a new thread; callers pair it with
        /// StopNetIdentMaster after their modal dialog closes.
        /// </summary>
        private void StartNetIdentMaster()
        {
            cNetIdent = new clsNetIdent(AdapterIP);
            cNetIdent.NetIdentIdentifyReply += new clsNetIdent.IdentifyReplyEventHandler(cNetIdent_IdentifyReply);
            cNetIdent.NetIdentSetAddrReply += new clsNetIdent.SetIpAddressReplyHandler(cNetIdent_SetAddrReply);
            cNetIdent.NetIdentMasterKO += new clsNetIdent.MasterKOEventHandler(cNetIdent_MasterKO);
            netIdentThread = new Thread(new ThreadStart(cNetIdent.StartNetIdentMaster));
            netIdentThread.Start();
            // As a background thread it does not keep the process alive once the application shuts
            // down.
            netIdentThread.IsBackground = true;
            this.logFromMainThread("NetIdent Master started on IP " + AdapterIP, LogLevel.Info);
        }

        /// <summary>
        /// Disposes the master and clears the field; a second call while cNetIdent is already null
        /// does nothing, which matters because both the MasterKO handler and the scan or assignment
        /// methods may stop the same master.
        /// </summary>
        private void StopNetIdentMaster()
        {
            if (cNetIdent != null)
            {
                cNetIdent.Dispose();
                this.logFromMainThread("NetIdent Master stopped", LogLevel.Info);
                SetDefaultGeneralStatusTBox();
                cNetIdent = null;
            }
        }

        private void SetGeneralStatusTBox(string newStatus)
        {
            textBoxStatus.Text = newStatus;
        }

        private void SetDefaultGeneralStatusTBox()
        {
            SetGeneralStatusTBox("Ethernet Adapter in use: " + AdapterIP);
        }

        #region ACTION_METHODS

        private void btnGeneral_Settings_Click(object sender, RoutedEventArgs e)
        {
            // The timeout is passed as short and read back through ScanSeconds; SubnetMask and
            // Gateway seed the dialog fields.
            GeneralSettingsWindow genSettWindow = new GeneralSettingsWindow(SubnetMask, Gateway, (short)ScanSecsTimeout) { Owner = this };
            genSettWindow.ShowDialog();

            // Only an accepted dialog changes the fields and config; cancelling leaves both
            // untouched.
            if (genSettWindow.bNewSettingsOK)
            {
                SubnetMask = genSettWindow.SubnetMaskSetting;
                Gateway = genSettWindow.GatewaySetting;
                ScanSecsTimeout = (ushort)genSettWindow.ScanSeconds;
                // Updating config here is what carries the new defaults into the file written on
                // close.
                config.SetProperties(SubnetMask, Gateway, ScanSecsTimeout);
            }
        }

        private void btnScan_For_Devices_Click(object sender, RoutedEventArgs e)
        {
            ScanNetIdent();
        }

        private void btnChange_Device_Settings_Click(object sender, RoutedEventArgs e)
        {
            ConfigureDeviceSettings();
        }

        /// <summary>
        /// Double-click and the settings button share ConfigureDeviceSettings, so both need a
        /// selected device.
        /// </summary>
        private void mouseListView_DoubleClick(object sender, RoutedEventArgs e)
        {
            ConfigureDeviceSettings();
        }

        private void menuShow_Device_Status_Click(object sender, RoutedEventArgs e)
        {
            string sInfoToShow = "Device Status:\n\n";

            if (listViewClients.SelectedItem != null)
            {
                ClientDevices curSelectedDev = listViewClients.SelectedItem as ClientDevices;
                // Status codes 0, 1 and 2 are the values the scan leaves and SetClientSettings
                // stores for failure and success; any other value shows UNKNOWN.
                switch (curSelectedDev.Status)
                {
                    case 0:
                        sInfoToShow += "Device retrieved by NetIdent Scan";
                        break;
                    case 1:
                        sInfoToShow += "Network settings configuration failed on device";
                        break;
                    case 2:
                        sInfoToShow += "Network settings configuration successfully performed on device";
                        break;
                    default:
                        sInfoToShow += "UNKNOWN";
                        break;
                }
                MessageBox.Show(sInfoToShow, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                MessageBox.Show("Select a device for Device Status display", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Marks every adapter whose Text occurs in the clicked item's string as checked and all
        /// others unchecked, and switches AdapterIP to the matched address; if several match, the
        /// last in list order wins, and if none matches AdapterIP keeps its old value while every
        /// check is cleared. A new scan then runs on the chosen adapter.
        /// </summary>
        private void menuAdapter_Click(object sender, RoutedEventArgs e)
        {
            string senderClicked = sender.ToString();
            foreach (CAdapters adapter in ListOfAdapters)
            {
                if (senderClicked.Contains(adapter.Text))
                {
                    adapter.SetIsChecked(true);
                    AdapterIP = adapter.IpAddress;
                }
                else
                {
                    adapter.SetIsChecked(false);
                }
            }
            ScanNetIdent();
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow() { Owner = this };
            aboutWindow.ShowDialog();
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ClearClientsList()
        {
            // RemoveAll's result decides only the log line and whether the file name and title
            // reset; the view is refreshed either way so the list matches the collection.
            if (clients.RemoveAll())
            {
                this.logFromMainThread("Devices collection cleared", LogLevel.Info);
                clientsSerializationFile = "";
                this.Title = "EIP Configuration Tool *** " + clientsSerializationFile;
            }
            else
            {
                this.logFromMainThread("Unable to clear devices collection", LogLevel.Warn);
            }
            clientsView.Refresh();
        }

        /// <summary>
        /// Scan order: start the master, clear the old list, send the identify request, then show
        /// the progress dialog modally for ScanSecsTimeout seconds while IdentifyReply events fill
        /// the collection; the master is stopped after the dialog closes and the found count is
        /// reported.
        /// </summary>
        private void ScanNetIdent()
        {
            if (!string.IsNullOrWhiteSpace(AdapterIP))
            {
                StartNetIdentMaster();
                if (cNetIdent != null)
                {
                    // Clearing happens after the master starts but before the request goes out, so
                    // the list ends up holding the devices that replied during this scan.
                    ClearClientsList();
                    ScanNetIdentProgressBar scNetIdentPrBar = new ScanNetIdentProgressBar() { Owner = this };
                    cNetIdent.SendNetIdentIdentifyReqMessage();
                    this.logFromMainThread("NetIdent Devices Scan started", LogLevel.Info);
                    SetGeneralStatusTBox("NetIdent Master is performing Devices Scan");
                    // ShowDialog blocks this method but keeps pumping messages, which lets the
                    // Dispatcher.Invoke calls from the reply handlers run while the dialog is
                    // open.
                    scNetIdentPrBar.StartPhase1(ScanSecsTimeout);
                    scNetIdentPrBar.ShowDialog();
                    StopNetIdentMaster();

                    if (clients.numOfClients > 0)
                    {
                        this.logFromMainThread("Devices Scan complete. Number of Devices found: " + clients.numOfClients, LogLevel.Info);
                        SetGeneralStatusTBox("Devices Scan complete. Number of Devices found: " + clients.numOfClients);
                    }
                    else
                    {
                        this.logFromMainThread("Devices Scan complete: No Device found", LogLevel.Info);
                        SetGeneralStatusTBox("Devices Scan complete: No Device found");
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
        /// Gives the device a provisional address through NetIdent. The four NetIdent fields come
        /// from SetNetIdentInfos during a scan, so a device never scanned fails the check; success
        /// is judged by IPAddressCurrent, which the SetAddrReply handler updates, with a ping of
        /// the new address as fallback. The master is stopped on every path before returning.
        /// </summary>
        private bool SetNetIdentIPAddress(ClientDevices clientToSet, string netIdentIPAddrToAssign)
        {
            bool bRet = false;

            StartNetIdentMaster();
            if (cNetIdent != null)
            {
                // Parse throws on a malformed string; SetClientSettings passes an address built by
                // GetAvailableIpAddress. The bytes are stored on the client so the request below
                // reads them back from it.
                clientToSet.NetIdentIpAddress = IPAddress.Parse(netIdentIPAddrToAssign).GetAddressBytes();

                if ((clientToSet.NetIdentIpAddress != null) && (clientToSet.NetIdentEthernetAddress != null) && (clientToSet.NetIdentSerialNumber != null) && (clientToSet.NetIdentDeviceType != null))
                {
                    SetNetIdentProgressBar scNetIdentPrBar = new SetNetIdentProgressBar(netIdentIPAddrToAssign) { Owner = this };
                    // The progress dialog is handed to the master together with the request;
                    // ShowDialog then blocks until it closes.
                    cNetIdent.SendNetIdentSetIpAddressReqMessage(clientToSet.NetIdentIpAddress, clientToSet.NetIdentEthernetAddress, clientToSet.NetIdentSerialNumber, clientToSet.NetIdentDeviceType, 10, scNetIdentPrBar);
                    scNetIdentPrBar.ShowDialog();

                    // IPAddressCurrent is compared as a string and normally matches only because a
                    // SET IP ADDRESS REPLY arrived while the dialog was open.
                    if (clientToSet.IPAddressCurrent.Equals(netIdentIPAddrToAssign))
                    {
                        this.logFromMainThread("NetIdent address assignment reply OK (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Info);
                        bRet = true;
                    }
                    else
                    {
                        // Without a reply, a device answering a ping on the new address counts as
                        // success, and the client record is updated here instead of in the reply
                        // handler.
                        if (CommonUtils.CheckIPAlive(netIdentIPAddrToAssign))
                        {
                            clientToSet.SetIPAddressCurrent(netIdentIPAddrToAssign);
                            clientToSet.SetModDateAndTime(DateTime.Now);
                            this.logFromMainThread("NetIdent address assignment reply not received. But device pingable (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Warn);
                            this.logFromMainThread("Updated client current IP address: " + clientToSet.IPAddressCurrent, LogLevel.Info);
                            bRet = true;
                        }
                        else
                        {
                            this.logFromMainThread("NetIdent address assignment reply not received and device not pingable (" + clientToSet.EthAddress + ":" + netIdentIPAddrToAssign + ")", LogLevel.Warn);
                            MessageBox.Show("Unable to complete NetIdent IP address assignment for the selected device. No assignment confirmation received. Try again later", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            bRet = false;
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

            StopNetIdentMaster();
            return bRet;
        }

        /// <summary>
        /// Moves the device to its target settings in four request and reply steps, each polled up
        /// to 20 times at 100 ms, about two seconds per step: read configuration control (4-byte
        /// reply), set it to 0 (1-byte reply), read the TCP/IP interface (at least 20 bytes), write
        /// IPAddress, SubnetMask and Gateway (1-byte reply). Any mismatch shows a warning and
        /// returns false; only the last success returns true.
        /// </summary>
        private bool SetEthernetIPSettings(ClientDevices clientToSet)
        {
            bool bRet = false;
            int iTmpSec = 0;

            // Rebinds the channel to the adapter in use, then targets the device at its current
            // address, which after the NetIdent step is the provisional one.
            objEthernetIP.ReclaimHosts(AdapterIP);
            objEthernetIP.IPAddress = clientToSet.IPAddressCurrent;
            // A device that does not answer a ping is reported and left unchanged; no request is
            // sent to it.
            if (CommonUtils.CheckIPAlive(objEthernetIP.IPAddress))
            {
                objEthernetIP.SendUCMMTCPIPGetConfigurationControlReq();
                // The loop ends as soon as exactly 4 bytes are buffered or after the 20th attempt;
                // a warning is logged on every attempt, so a slow reply leaves up to 20 log lines.
                while ((objEthernetIP.GetDataSize() != 4) && (iTmpSec < 20))
                {
                    Thread.Sleep(100);
                    iTmpSec++;
                    this.logFromMainThread("Ethernet/IP RESPONSE packet not received yet (GetConfigurationControlReq). Attempt n. " + iTmpSec, LogLevel.Warn);
                }
                // The counter is reset after every wait so each step gets its own 20 attempts.
                iTmpSec = 0;

                if (objEthernetIP.GetDataSize() != 4)
                {
                    MessageBox.Show("Problems enabling Static IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.logFromMainThread("Problems enabling Static IP Mode, GET_CONF_CONTROL_RESPONSE_BYTES not as expected: " + objEthernetIP.GetDataSize(), LogLevel.Error);
                }
                else
                {
                    bool bTest;
                    // The request clears the previous reply before it is sent, so the size check
                    // below counts only the reply to this request.
                    bTest = objEthernetIP.SendUCMMTCPIPSetConfigurationControlReq(0);
                    if (bTest)
                    {
                        while ((objEthernetIP.GetDataSize() != 1) && (iTmpSec < 20))
                        {
                            Thread.Sleep(100);
                            iTmpSec++;
                            this.logFromMainThread("Ethernet/IP RESPONSE packet not received yet (SetConfigurationControlReq). Attempt n. " + iTmpSec, LogLevel.Warn);
                        }
                        iTmpSec = 0;

                        if (objEthernetIP.GetDataSize() != 1)
                        {
                            MessageBox.Show("Problems enabling STATIC IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            this.logFromMainThread("Problems enabling STATIC IP Mode, SET_CONF_CONTROL_RESPONSE_BYTES not as expected: " + objEthernetIP.GetDataSize(), LogLevel.Warn);
                        }
                        else
                        {
                            // The code treats a single reply byte of 119 as success; any other
                            // value goes to the error-response branch.
                            if (objEthernetIP.GetRespDataByte() == 119)
                            {
                                this.logFromMainThread("Static IP Mode enabling performed. SetConfigurationControl REQUEST packet successfully sent", LogLevel.Info);
                                clientToSet.SetModDateAndTime(DateTime.Now);

                                // Clears the buffered 1-byte reply so the size check below
                                // measures only the interface reply.
                                objEthernetIP.ResetData();
                                objEthernetIP.SendUCMMTCPIPGetInterfaceReq();
                                // Unlike the other waits, this one accepts any reply of 20 bytes
                                // or more rather than one exact size.
                                while ((objEthernetIP.GetDataSize() < 20) && (iTmpSec < 20))
                                {
                                    Thread.Sleep(100);
                                    iTmpSec++;
                                    this.logFromMainThread("Ethernet/IP RESPONSE packet not received yet (GetInterfaceReq). Attempt n. " + iTmpSec, LogLevel.Warn);
                                }
                                iTmpSec = 0;

                                if (objEthernetIP.GetDataSize() < 20)
                                {
                                    MessageBox.Show("Problems retreiving device TCP/IP settings via Ethernet/IP. Unable to complete device network settings change. Try again later.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    this.logFromMainThread("Problems retreiving device TCP/IP settings via Ethernet/IP, unable to complete device network settings change, TCP_IP_INTERFACE_RESPONSE_MIN_BYTES not as expected: " + objEthernetIP.GetDataSize(), LogLevel.Error);
                                }
                                else
                                {
                                    // Sends the target values stored by ConfigureDeviceSettings;
                                    // the device keeps its provisional address until this step
                                    // succeeds.
                                    bool bTest1 = objEthernetIP.SendUCMMTCPIPSetInterfaceReq(clientToSet.IPAddress, clientToSet.SubnetMask, clientToSet.Gateway);
                                    if (bTest1)
                                    {
                                        while ((objEthernetIP.GetDataSize() != 1) && (iTmpSec < 20))
                                        {
                                            Thread.Sleep(100);
                                            iTmpSec++;
                                            this.logFromMainThread("Ethernet/IP RESPONSE packet not received yet (SetInterfaceReq). Attempt n. " + iTmpSec, LogLevel.Warn);
                                        }
                                        iTmpSec = 0;

                                        if (objEthernetIP.GetDataSize() != 1)
                                        {
                                            MessageBox.Show("Problems encountered assigning device network settings", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            this.logFromMainThread("Problems encountered assigning device network settings. Error in building or sending SetInterface REQUEST packet", LogLevel.Error);
                                        }
                                        else
                                        {
                                            if (objEthernetIP.GetRespDataByte() == 119)
                                            {
                                                this.logFromMainThread("Set Device IP Settings process complete. SetInterface REQUEST packet successfully sent.", LogLevel.Info);
                                                // Only here does the record's current address become
                                                // the target address; on every failure path it keeps
                                                // the provisional one.
                                                clientToSet.SetIPAddressCurrent(clientToSet.IPAddress);
                                                clientToSet.SetModDateAndTime(DateTime.Now);
                                                bRet = true;
                                            }
                                            else
                                            {
                                                MessageBox.Show("Problems encountered assigning device network settings.\nEthernet/IP error response.\nDevice configuration settings chosen likely to be not compatible.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                this.logFromMainThread("Problems encountered assigning device network settings. Ethernet/IP error response. Device configuration settings chosen likely to be not compatible", LogLevel.Error);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Problems encountered assigning device network settings.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        this.logFromMainThread("Problems encountered assigning device network settingss. Error in building or sending SetInterface REQUEST packet.", LogLevel.Error);
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Problems enabling STATIC IP Mode. Ethernet/IP error response.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                this.logFromMainThread("Problems enabling STATIC IP Mode. Ethernet/IP error response.", LogLevel.Warn);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Problems enabling STATIC IP Mode", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.logFromMainThread("Problems enabling STATIC IP Mode. Error in sending SetConfigurationControl REQUEST packet", LogLevel.Warn);
                    }
                }
                // Clears whatever reply is left, on success and failure alike, so the next
                // configuration starts from an empty buffer.
                objEthernetIP.ResetData();
            }
            else
            {
                MessageBox.Show("Device with MAC address " + clientToSet.EthAddress + " not reachable on IP address " + objEthernetIP.IPAddress + ". Try again later.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return bRet;
        }

        /// <summary>
        /// Runs the full configuration of one device: refuse devices with no usable current
        /// address, find a free provisional address derived from the adapter address, assign it via
        /// NetIdent, then apply the target settings via Ethernet/IP. The outcome is stored as
        /// status 2 on full success and 1 on any failure, and the status box, view and cursor are
        /// restored at the end on every path.
        /// </summary>
        private void SetClientSettings(ClientDevices clientToSet)
        {
            CommonUtils.ChangeMouseCursor(Cursors.Wait);
            SetGeneralStatusTBox("Device configuration process in progress");

            // valid (already valued) IP address check
            if (!string.IsNullOrWhiteSpace(clientToSet.IPAddressCurrent) && !clientToSet.IPAddressCurrent.Equals("0.0.0.0"))
            {
                // The search can take a while, because each candidate not already in the
                // collection is pinged until one fails to answer.
                string availableIP = GetAvailableIpAddress(AdapterIP);

                this.logFromMainThread("Available IP address found for NetIdent address assignment:" + availableIP, LogLevel.Info);
                if (!string.IsNullOrWhiteSpace(availableIP))
                {
                    // The wait cursor is dropped while the NetIdent progress dialog is shown and
                    // set again before the Ethernet/IP polling, which blocks the UI thread.
                    CommonUtils.ChangeMouseCursor(null);
                    if (SetNetIdentIPAddress(clientToSet, availableIP))
                    {
                        CommonUtils.ChangeMouseCursor(Cursors.Wait);
                        if (SetEthernetIPSettings(clientToSet))
                        {
                            this.logFromMainThread("Ethernet/IP device settings assignment OK (" + clientToSet.EthAddress + ":" + clientToSet.IPAddress + ")", LogLevel.Info);
                            clientToSet.SetStatus(2);
                        }
                        else
                        {
                            this.logFromMainThread("Ethernet/IP device settings assignment failed (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                            clientToSet.SetStatus(1);
                        }
                    }
                    else
                    {
                        this.logFromMainThread("NetIdent IP address assignment failed (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                        clientToSet.SetStatus(1);
                    }
                }
                else
                {
                    MessageBox.Show("Unable to find an available IP address to assign to the device provisionally via NetIdent", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.logFromMainThread("Unable to find an available IP address to assign to the device provisionally via NetIdent (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                    clientToSet.SetStatus(1);
                }
            }
            else
            {
                MessageBox.Show("NetIdent address assignment is not allowed on devices with no valid IP address assigned yet", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.logFromMainThread("NetIdent address assignment is not allowed on devices with no valid IP address assigned yet (" + clientToSet.EthAddress + ")", LogLevel.Warn);
                clientToSet.SetStatus(1);
            }

            SetDefaultGeneralStatusTBox();
            clientsView.Refresh();
            CommonUtils.ChangeMouseCursor(null);
        }

        /// <summary>
        /// Opens the settings dialog for the selected device with the collection and the current
        /// defaults; when accepted, the target IP, mask and gateway are stored on the device before
        /// SetClientSettings reads them.
        /// </summary>
        private void ConfigureDeviceSettings()
        {
            if (listViewClients.SelectedItem != null)
            {
                ClientDevices curSelectedDev = listViewClients.SelectedItem as ClientDevices;
                ClientSettingsWindow clientSettingsWin = new ClientSettingsWindow(curSelectedDev, clients, SubnetMask, Gateway) { Owner = this };
                clientSettingsWin.ShowDialog();
                if (clientSettingsWin.bNewSettingsOK)
                {
                    curSelectedDev.SetIPAddress(clientSettingsWin.IpAddressSetting);
                    curSelectedDev.SetSubnetMask(clientSettingsWin.SubnetMaskSetting);
                    curSelectedDev.SetGateway(clientSettingsWin.GatewaySetting);
                    curSelectedDev.SetModDateAndTime(DateTime.Now);
                    SetClientSettings(curSelectedDev);
                    clientsView.Refresh();
                }
            }
            else
                MessageBox.Show("Select a device for Device Configuration", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion

        #region EVENTS_FROM_OTHER_THREADS

        /// <summary>
        /// Runs for each IDENTIFY REPLY raised by the NetIdent master. A reply with an unexpected
        /// MagicCookie is only logged. Otherwise missing validity flags are logged without
        /// stopping; an unknown MAC is inserted through InsertClient on the UI thread, while a
        /// known MAC gets its current address, time stamp and NetIdent data refreshed, so repeated
        /// replies keep one entry per MAC.
        /// </summary>
        public void cNetIdent_IdentifyReply(cNetIdentStruct d_NetIdent)
        {
            if (d_NetIdent.dData.MagicCookie.Equals("HINI"))
            {
                this.logFromExternalThread("Received IDENTIFY REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                // The bits 0x02, 0x04, 0x08 and 0x10 are tested separately; Flags of 0x1E has all
                // four set and logs nothing, while 0x06 logs the Ethernet Address and IP Address
                // warnings.
                if ((d_NetIdent.dData.Flags & 0x02) == 0)
                {
                    this.logFromExternalThread("WARNING: flag Device Type not set as valid", LogLevel.Warn);
                }
                if ((d_NetIdent.dData.Flags & 0x04) == 0)
                {
                    this.logFromExternalThread("WARNING: flag Serial Number not set as valid", LogLevel.Warn);
                }
                if ((d_NetIdent.dData.Flags & 0x08) == 0)
                {
                    this.logFromExternalThread("WARNING: flag Ethernet Address not set as valid", LogLevel.Warn);
                }
                if ((d_NetIdent.dData.Flags & 0x10) == 0)
                {
                    this.logFromExternalThread("WARNING: flag IP Address not set as valid", LogLevel.Warn);
                }

                // NewClient decides between insert and update by MAC address.
                if (clients.NewClient(d_NetIdent.dData.DevEthAddress))
                {
                    if (InsertClient(d_NetIdent.dData.DevEthAddress, d_NetIdent.dData.DevIpAddress, d_NetIdent.dData.DevName, d_NetIdent.dStruct))
                    {
                        this.logFromExternalThread("New NetIdent client (MAC:" + d_NetIdent.dData.DevEthAddress + ", IP:" + d_NetIdent.dData.DevIpAddress + ") inserted in collection. Up-to-date number of clients: " + clients.numOfClients, LogLevel.Info);
                    }
                    else
                    {
                        this.logFromExternalThread("Unable to insert in collection new NetIdent client with MAC address " + d_NetIdent.dData.DevEthAddress, LogLevel.Warn);
                    }
                }
                else
                {
                    this.logFromExternalThread("Client already in collection: " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                    ClientDevices curClient = clients.GetClientFromMacAddr(d_NetIdent.dData.DevEthAddress);
                    if (curClient != null)
                    {
                        curClient.SetIPAddressCurrent(d_NetIdent.dData.DevIpAddress);
                        curClient.SetModDateAndTime(DateTime.Now);
                        curClient.SetNetIdentInfos(d_NetIdent.dStruct);
                        this.logFromExternalThread("Updated client current IP address: " + curClient.IPAddressCurrent, LogLevel.Info);
                    }
                }
                // The view is refreshed on the UI thread whether the client was inserted, updated
                // or not found.
                refreshViewFromExternalThread();
            }
            else
            {
                this.logFromExternalThread("Received IDENTIFY REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress + " with unexpected MAGIC COOKIE field (" + d_NetIdent.dData.MagicCookie + ")", LogLevel.Warn);
            }
        }

        /// <summary>
        /// Handles the reply to a set-address request: after the same cookie check it updates the
        /// matching client's current address, which SetNetIdentIPAddress then compares with the
        /// address it asked for. A MAC not in the collection is only logged.
        /// </summary>
        public void cNetIdent_SetAddrReply(cNetIdentStruct d_NetIdent)
        {
            if (d_NetIdent.dData.MagicCookie.Equals("HINI"))
            {
                this.logFromExternalThread("Received SET IP ADDRESS REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress, LogLevel.Info);
                // Only the Ethernet and IP address flags are checked here; device type and serial
                // number validity are not tested for this reply.
                if ((d_NetIdent.dData.Flags & 0x08) == 0)
                {
                    this.logFromExternalThread("WARNING: flag Ethernet Address not set as valid", LogLevel.Warn);
                }
                if ((d_NetIdent.dData.Flags & 0x10) == 0)
                {
                    this.logFromExternalThread("WARNING: flag IP Address not set as valid", LogLevel.Warn);
                }

                ClientDevices curClient = clients.GetClientFromMacAddr(d_NetIdent.dData.DevEthAddress);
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
                refreshViewFromExternalThread();
            }
            else
            {
                this.logFromExternalThread("Received SET IP ADDRESS REPLY packet from client with MAC " + d_NetIdent.dData.DevEthAddress + " with unexpected MAGIC COOKIE field (" + d_NetIdent.dData.MagicCookie + ")", LogLevel.Warn);
            }
        }

        /// <summary>
        /// Raised when the master cannot run; all the work, stopping the master included, happens
        /// on the UI thread through Dispatcher.Invoke, which keeps the raising thread waiting until
        /// the warning box is closed.
        /// </summary>
        public void cNetIdent_MasterKO()
        {
            SimpleDelegate refresh = delegate ()
            {
                this.logFromExternalThread("Unable to run NetIdent Master on IP " + AdapterIP, LogLevel.Warn);
                StopNetIdentMaster();
                SetGeneralStatusTBox("Unable to run NetIdent Master on IP " + AdapterIP);
                MessageBox.Show("Unable to run NetIdent Master on IP " + AdapterIP, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                clientsView.Refresh();
            };
            Dispatcher.Invoke(refresh);
        }

        #endregion

        #region CLIENTS_SETTINGS_METHODS


        /// <summary>
        /// Returns the first address from the provisional base plus 1 up to 254 that is not held by
        /// a client in the collection, is not the adapter address and does not answer a ping, or an
        /// empty string when all 254 candidates fail. If candidates 1 and 2 are in the collection
        /// and 3 answers a ping, candidate 4 is returned.
        /// </summary>
        public string GetAvailableIpAddress(string adaptIp)
        {
            string availableIp = "";
            string tmpIP = "";
            string provBaseIP = CommonUtils.GetProvisionalIPBase(adaptIp);
            for (int i = 1; i < 255; i++)
            {
                tmpIP = provBaseIP + i.ToString();
                // The collection and adapter checks run first so a ping is sent only for addresses
                // not already known.
                if (!clients.IsIPUsed(tmpIP) && !tmpIP.Equals(adaptIp))
                {
                    if (!CommonUtils.CheckIPAlive(tmpIP))
                    {
                        availableIp = tmpIP;
                        break;
                    }
                }
            }
            return availableIp;
        }

        #endregion

        #region SERIALIZATION METHODS

        /// <summary>
        /// Performs serialization of clients collection
        /// </summary>
        /// <returns></returns>
        private bool SerializeClientsInfos()
        {
            bool bRet = false;

            try
            {
                // File.Create overwrites an existing file of the same name; any exception,
                // including one from an empty file name, is caught and logged and the method
                // returns false.
                var outFile = File.Create(clientsSerializationFile);
                clientsSerializer.Serialize(outFile, clients);
                outFile.Close();
                this.logFromMainThread("Clients info successfully saved in serialization file " + clientsSerializationFile, LogLevel.Info);
                bRet = true;
            }
            catch (Exception ex)
            {
                this.logFromMainThread("Error encountered performing serialization of file " + clientsSerializationFile + " (" + ex.ToString() + ").", LogLevel.Error);
            }
            return bRet;
        }

        /// <summary>
        /// Returns true only when EIPCTConfig.xml exists and deserializes; on false config is not
        /// assigned here, and the constructor supplies defaults.
        /// </summary>
        private bool DeserializeEIPCTConfig()
        {
            bool bRet = false;
            string tmpAppConfigFile = confFolderPath + "EIPCTConfig.xml";

            if (File.Exists(tmpAppConfigFile))
            {
                try
                {
                    // Disposed on leaving the try, also when deserialization throws
                    using StreamReader readFile = new StreamReader(tmpAppConfigFile);
                    config = (EIPCTConfig)configSerializer.Deserialize(readFile);
                    readFile.Close();
                    bRet = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    this.logFromMainThread("Error encountered opening " + tmpAppConfigFile + " (" + ex.ToString() + ").", LogLevel.Error);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes config to the same file DeserializeEIPCTConfig reads, replacing any earlier copy;
        /// failures are logged and reported as false.
        /// </summary>
        private bool SerializeEIPCTConfig()
        {
            bool bRet = false;
            string tmpAppConfigFile = confFolderPath + "EIPCTConfig.xml";

            try
            {
                var outFile = File.Create(tmpAppConfigFile);
                configSerializer.Serialize(outFile, config);
                outFile.Close();
                this.logFromMainThread("Default configurations successfully saved in serialization file " + tmpAppConfigFile, LogLevel.Info);
                bRet = true;
            }
            catch (Exception ex)
            {
                this.logFromMainThread("Error encountered performing serialization of file " + tmpAppConfigFile + " (" + ex.ToString() + ").", LogLevel.Error);
            }
            return bRet;
        }

        #endregion

        #region Accessible functions from external threads

        /// <summary>
        /// Called from the NetIdent side; the insertion runs on the UI thread via
        /// Dispatcher.Invoke, which waits for the delegate, so bResult holds its outcome when
        /// returned. The new client gets the current default SubnetMask and Gateway, a client that
        /// cannot be found again after insertion counts as failure, and a successful insert
        /// restores a minimized window and brings it to the front.
        /// </summary>
        public bool InsertClient(string MacId, string IpAddr, string DevName, cNetIdentStruct.NetIdentStruct netIdSt)
        {
            bool bResult = false;
            SimpleDelegate insertNewClient = delegate ()
            {
                bResult = clients.InsertClientNetIdent(MacId, IpAddr, this.SubnetMask, this.Gateway, DevName);
                if (bResult)
                {
                    ClientDevices clientToSetId = clients.GetClientFromMacAddr(MacId);
                    if (clientToSetId != null)
                    {
                        clientToSetId.SetNetIdentInfos(netIdSt);
                    }
                    else
                    {
                        bResult = false;
                    }

                    if (bResult)
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        Activate();
                    }
                }
            };
            Dispatcher.Invoke(insertNewClient);
            return bResult;
        }

        /// <summary>
        /// Dispatcher.Invoke waits until the refresh has run, so the caller continues only after
        /// the view is re-sorted.
        /// </summary>
        public void refreshViewFromExternalThread()
        {
            SimpleDelegate refresh = delegate ()
            {
                clientsView.Refresh();
            };
            Dispatcher.Invoke(refresh);
        }

        /// <summary>
        /// Logging from another thread is routed to the UI thread and waits for it; the default
        /// level is Trace.
        /// </summary>
        public void logFromExternalThread(string stringToLog, LogLevel level = LogLevel.Trace)
        {
            SimpleDelegate refresh = delegate ()
            {
                this.LogMessage(logger, stringToLog, level);
            };
            Dispatcher.Invoke(refresh);
        }

        /// <summary>
        /// Logs directly on the calling thread, for code already on the UI thread.
        /// </summary>
        public void logFromMainThread(string stringToLog, LogLevel level = LogLevel.Trace)
        {
            LogMessage(logger, stringToLog, level);
        }
        #endregion

        /// <summary>
        /// A null logger, as in the second-instance branch, makes every call do nothing; a level
        /// outside the six listed is dropped.
        /// </summary>
        protected void LogMessage(NLogLogger logger, String strMsg, LogLevel level = LogLevel.Trace)
        {
            if (logger != null)
            {
                switch (level)
                {
                    case LogLevel.Fatal:
                        logger.Fatal(strMsg); break;
                    case LogLevel.Error:
                        logger.Error(strMsg); break;
                    case LogLevel.Warn:
                        logger.Warn(strMsg); break;
                    case LogLevel.Info:
                        logger.Info(strMsg); break;
                    case LogLevel.Debug:
                        logger.Debug(strMsg); break;
                    case LogLevel.Trace:
                        logger.Trace(strMsg); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Two-argument overload that logs at Info.
        /// </summary>
        private void LogMessage(NLogLogger logger, String szMessage)
        {
            LogMessage(logger, szMessage, LogLevel.Info);
        }
        /// <summary>
        /// Parameterless delegate type used to hand closures to Dispatcher.Invoke.
        /// </summary>
        private delegate void SimpleDelegate();
    }
}

using System;
using System.ComponentModel;

namespace SeldeBex
{
    /// <summary>
    /// One device of the list: the address it answers on now (IPAddressCurrent) and the settings
    /// to give it (IPAddress, SubnetMask, Gateway). Public properties with a parameterless
    /// constructor, so XmlSerializer can save the list on exit.
    /// </summary>
    public class ClientDevices : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string EthAddress { get; set; }
        public string IPAddressCurrent { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string DevName { get; set; }
        public DateTime InsDateAndTime { get; set; }
        public DateTime ModDateAndTime { get; set; }
        public int Status { get; set; }

        // NetIdent fields of the last reply, sent back to the device with a set-address request
        public byte[] NetIdentIpAddress { get; set; }
        public byte[] NetIdentEthernetAddress { get; set; }
        public byte[] NetIdentSerialNumber { get; set; }
        public byte[] NetIdentDeviceType { get; set; }

        public ClientDevices()
        {
        }

        /// <summary>
        /// The scanned address is both the current address and the one to set.
        /// </summary>
        public ClientDevices(string MacAddr, string strIpAddress, string strSubnetMask, string strGateway, string strDevName, DateTime insDateAndTime, int status)
        {
            EthAddress = MacAddr;
            IPAddressCurrent = strIpAddress;
            IPAddress = strIpAddress;
            SubnetMask = strSubnetMask;
            Gateway = strGateway;
            DevName = strDevName;
            InsDateAndTime = insDateAndTime;
            ModDateAndTime = insDateAndTime;
            Status = status;
        }

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Raise PropertyChanged only when the value changes.
        /// </summary>
        public void SetIPAddressCurrent(string value)
        {
            if (IPAddressCurrent != value)
            {
                IPAddressCurrent = value;
                NotifyPropertyChanged("IPAddressCurrent");
            }
        }

        public void SetIPAddress(string value)
        {
            if (IPAddress != value)
            {
                IPAddress = value;
                NotifyPropertyChanged("IPAddress");
            }
        }

        public void SetSubnetMask(string value)
        {
            if (SubnetMask != value)
            {
                SubnetMask = value;
                NotifyPropertyChanged("SubnetMask");
            }
        }

        public void SetGateway(string value)
        {
            if (Gateway != value)
            {
                Gateway = value;
                NotifyPropertyChanged("Gateway");
            }
        }

        public void SetModDateAndTime(DateTime value)
        {
            if (ModDateAndTime != value)
            {
                ModDateAndTime = value;
                NotifyPropertyChanged("ModDateAndTime");
            }
        }

        public void SetStatus(int value)
        {
            if (Status != value)
            {
                Status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public void SetNetIdentInfos(cNetIdentStruct.NetIdentStruct netIdSt)
        {
            NetIdentIpAddress = netIdSt.D_ipAddress;
            NetIdentEthernetAddress = netIdSt.D_ethernetAddress;
            NetIdentSerialNumber = netIdSt.D_serialNumber;
            NetIdentDeviceType = netIdSt.D_deviceType;
        }
    }
}

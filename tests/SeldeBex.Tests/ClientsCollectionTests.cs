/*
 * Checks ClientsCollection and EIPCTConfig through their public members. A two-device list is
 * either changed and put through an XmlSerializer round trip, as when the list and the general
 * settings are saved to file and read back, or used to check the list rules on MAC lookup, used
 * addresses and the client count.
 */
using System.IO;
using System.Xml.Serialization;
using SeldeBex;
using Xunit;

// The NetIdent and EtherNet/IP tests share fixed ports and the adapter's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeldeBex.Tests
{
    public class ClientsCollectionTests
    {
        private static ClientsCollection TwoDevices()
        {
            ClientsCollection clients = new ClientsCollection();
            clients.InsertClientNetIdent("00-02-A2-00-00-01", "192.168.1.11", "255.255.255.0", "0.0.0.0", "Dev 1");
            clients.InsertClientNetIdent("00-02-A2-00-00-02", "192.168.1.12", "255.255.255.0", "0.0.0.0", "Dev 2");
            return clients;
        }

        private static T RoundTrip<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, value);
            // Serialize leaves the stream at its end, so rewinding lets Deserialize read what was
            // just written.
            stream.Position = 0;
            return (T)serializer.Deserialize(new StreamReader(stream));
        }

        [Fact]
        public void SavingOnExit_KeepsDevicesStatusAndNetIdentBytes()
        {
            ClientsCollection clients = TwoDevices();
            ClientDevices first = clients.clientItems[0];
            first.SetNetIdentInfos(new cNetIdentStruct.NetIdentStruct
            {
                D_ipAddress = new byte[] { 192, 168, 1, 11 },
                D_ethernetAddress = new byte[] { 0, 2, 0xA2, 0, 0, 1 },
                D_serialNumber = new byte[] { 1, 0, 0, 0 },
                D_deviceType = new byte[] { 1, 0, 0, 0 }
            });
            // Only the planned address changes; the asserts expect IPAddressCurrent to keep the
            // inserted 192.168.1.11.
            first.SetIPAddress("192.168.1.50");
            first.SetStatus((int)CommonUtils.Status.STATIC_IP_OK);

            ClientsCollection read = RoundTrip(clients);

            Assert.Equal(2, read.numOfClients);
            Assert.Equal(2, read.clientItems.Count);
            ClientDevices readFirst = read.GetClientFromMacAddr("00-02-A2-00-00-01");
            Assert.Equal("192.168.1.11", readFirst.IPAddressCurrent);
            Assert.Equal("192.168.1.50", readFirst.IPAddress);
            Assert.Equal("255.255.255.0", readFirst.SubnetMask);
            Assert.Equal("Dev 1", readFirst.DevName);
            Assert.Equal((int)CommonUtils.Status.STATIC_IP_OK, readFirst.Status);
            Assert.Equal(first.InsDateAndTime, readFirst.InsDateAndTime);
            Assert.Equal(new byte[] { 192, 168, 1, 11 }, readFirst.NetIdentIpAddress);
            Assert.Equal(new byte[] { 0, 2, 0xA2, 0, 0, 1 }, readFirst.NetIdentEthernetAddress);
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, readFirst.NetIdentSerialNumber);
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, readFirst.NetIdentDeviceType);
            ClientDevices readSecond = read.GetClientFromMacAddr("00-02-A2-00-00-02");
            Assert.Equal("192.168.1.12", readSecond.IPAddress);
            // The second device, never given a status, is expected to keep NETIDENT_SCAN, and its
            // unset NetIdent arrays to come back null rather than empty.
            Assert.Equal((int)CommonUtils.Status.NETIDENT_SCAN, readSecond.Status);
            Assert.Null(readSecond.NetIdentEthernetAddress);
        }

        [Fact]
        public void GeneralSettings_LastAcrossStartsThroughTheConfigFile()
        {
            EIPCTConfig config = new EIPCTConfig();
            config.SetProperties("255.255.0.0", "10.0.0.1", 30);

            EIPCTConfig read = RoundTrip(config);

            Assert.Equal("255.255.0.0", read.DefaultSubnetMask);
            Assert.Equal("10.0.0.1", read.DefaultGateway);
            Assert.Equal(30, read.DefaultScanSecsTimeout);
        }

        [Fact]
        public void ListRules_MacIdentifiesADevice_CurrentAddressCountsAsUsed_CountFollowsRemovals()
        {
            ClientsCollection clients = TwoDevices();
            ClientDevices second = clients.GetClientFromMacAddr("00-02-A2-00-00-02");

            // NewClient answers whether a MAC is absent from the list and adds nothing, as the
            // null lookup after it shows.
            Assert.False(clients.NewClient("00-02-A2-00-00-01"));
            Assert.True(clients.NewClient("00-02-A2-00-00-03"));
            Assert.Null(clients.GetClientFromMacAddr("00-02-A2-00-00-03"));

            // IsIPUsed is expected to look only at current addresses: a planned .60 counts as free
            // until SetIPAddressCurrent, after which .12 is free.
            second.SetIPAddress("192.168.1.60");
            Assert.True(clients.IsIPUsed("192.168.1.12"));
            Assert.False(clients.IsIPUsed("192.168.1.60"));
            second.SetIPAddressCurrent("192.168.1.60");
            Assert.True(clients.IsIPUsed("192.168.1.60"));
            Assert.False(clients.IsIPUsed("192.168.1.12"));

            // Removing a device lowers the count and makes its MAC new again; RemoveAll reports
            // success and leaves an empty list.
            clients.RemoveClient(second);
            Assert.Equal(1, clients.numOfClients);
            Assert.True(clients.NewClient("00-02-A2-00-00-02"));
            Assert.True(clients.RemoveAll());
            Assert.Equal(0, clients.numOfClients);
            Assert.Empty(clients.clientItems);
        }
    }
}

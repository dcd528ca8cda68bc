/*
 * Tests the network identification master against local devices. One test starts a master on a
 * background thread, broadcasts an identify request and waits for two replies. It then feeds each
 * reply into a ClientsCollection and checks the stored addresses and names. The other test expects
 * a second master on the same address to raise its failure event while the first holds the port.
 * Each test disposes its running master and then expects Join to return within five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using EipDevice;
using SeldeBex;
using Xunit;

namespace SeldeBex.Tests
{
    public class NetIdentTests
    {
        // Every master of the tests is bound here: a broadcast from 127.0.0.1 stays on this machine.
        private const string MasterIp = "127.0.0.1";

        /// <summary>
        /// Runs StartNetIdentMaster off the test thread so the test can send requests and assert
        /// meanwhile. IsBackground keeps a master that never returns from holding the test process
        /// open.
        /// </summary>
        private static Thread StartMaster(clsNetIdent master)
        {
            Thread thread = new Thread(master.StartNetIdentMaster);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        [Fact]
        public void ScanForDevices_FillsTheListFromTheIdentifyReplies()
        {
            // Each entry is a "MAC/IP" pair. The assertions below expect the replies to carry
            // these addresses and the names "EipDevice 1" and "EipDevice 2" in that order.
            using (DeviceHost devices = new DeviceHost(new[] { "00-02-A2-00-00-01/127.0.0.11", "00-02-A2-00-00-02/127.0.0.12" }))
            {
                clsNetIdent master = new clsNetIdent(MasterIp);
                ConcurrentQueue<cNetIdentStruct> replies = new ConcurrentQueue<cNetIdentStruct>();
                // Replies are queued by the handler as they are raised, so a ConcurrentQueue is
                // used. The handler is attached before the master starts so no early reply is
                // lost.
                master.NetIdentIdentifyReply += replies.Enqueue;
                Thread thread = StartMaster(master);

                master.SendNetIdentIdentifyReqMessage();
                // The wait's result is ignored; if the timeout passes, the count assertion after
                // Join reports it.
                SpinWait.SpinUntil(() => replies.Count == 2, 5000);
                master.Dispose();
                Assert.True(thread.Join(5000));

                Assert.Equal(2, replies.Count);
                ClientsCollection clients = new ClientsCollection();
                foreach (cNetIdentStruct reply in replies)
                {
                    Assert.Equal("HINI", reply.dData.MagicCookie);
                    // Masking with these four flags checks only that they are set; any other flag
                    // bits in the reply do not affect the test.
                    uint valid = CommonUtils.NID_FLAG_DEVICE_TYPE | CommonUtils.NID_FLAG_SERIAL_NUMBER | CommonUtils.NID_FLAG_ETHERNET_ADDRESS | CommonUtils.NID_FLAG_IP_ADDRESS;
                    Assert.Equal(valid, reply.dData.Flags & valid);
                    // as MainWindow.cNetIdent_IdentifyReply and InsertClient do
                    Assert.True(clients.NewClient(reply.dData.DevEthAddress));
                    clients.InsertClientNetIdent(reply.dData.DevEthAddress, reply.dData.DevIpAddress, CommonUtils.DEFAULT_SUBNET_MASK, CommonUtils.DEFAULT_GATEWAY, reply.dData.DevName);
                    clients.GetClientFromMacAddr(reply.dData.DevEthAddress).SetNetIdentInfos(reply.dStruct);
                }

                Assert.Equal(2, clients.numOfClients);
                ClientDevices first = clients.GetClientFromMacAddr("00-02-A2-00-00-01");
                Assert.Equal("127.0.0.11", first.IPAddressCurrent);
                Assert.Equal("EipDevice 1", first.DevName);
                Assert.Equal(new byte[] { 127, 0, 0, 11 }, first.NetIdentIpAddress);
                Assert.Equal(new byte[] { 0x00, 0x02, 0xA2, 0x00, 0x00, 0x01 }, first.NetIdentEthernetAddress);
                Assert.Equal(4, first.NetIdentSerialNumber.Length);
                Assert.Equal(4, first.NetIdentDeviceType.Length);
                ClientDevices second = clients.GetClientFromMacAddr("00-02-A2-00-00-02");
                Assert.Equal("127.0.0.12", second.IPAddressCurrent);
                Assert.Equal("EipDevice 2", second.DevName);
            }
        }

        [Fact]
        public void MasterWhosePortIsHeld_RaisesMasterKO()
        {
            clsNetIdent first = new clsNetIdent(MasterIp);
            clsNetIdent second = new clsNetIdent(MasterIp);
            bool firstKO = false, secondKO = false;
            first.NetIdentMasterKO += () => firstKO = true;
            second.NetIdentMasterKO += () => secondKO = true;
            Thread firstThread = StartMaster(first);

            // Called on the test thread: the test expects this call to return once the port is
            // held, with NetIdentMasterKO already raised.
            second.StartNetIdentMaster();

            first.Dispose();
            Assert.True(firstThread.Join(5000));
            Assert.True(secondKO);
            // Shows that disposing a running master does not raise its failure event.
            Assert.False(firstKO);
        }
    }
}

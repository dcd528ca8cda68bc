/*
 * Drives CEthernetIP and the EtIPAdapter against simulated devices from DeviceHost, one per
 * loopback address, and against a bare listener that never answers. A test sends a request and
 * then waits, either by polling the size of CEthernetIP's static reply data or by taking events
 * recorded through a callback that still forwards them to CEthernetIP.LogEvent. It then reads the
 * reply bytes from CEthernetIP.data, and ReadAddress turns address fields, sent as little-endian
 * UDINTs, into dotted text. Each device host is disposed at the end of its test, which frees the
 * fixed ports for the next one.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EipDevice;
using EtIPAdapter;
using SeldeBex;
using Xunit;

namespace SeldeBex.Tests
{
    public class EtherNetIPTests
    {
        /// <summary>
        /// The adapter and every device use 127.x addresses, the only peers DeviceHost answers.
        /// </summary>
        private const string AdapterIp = "127.0.0.1";

        // As MainWindow.SetEthernetIPSettings waits for an answer
        private static ushort WaitForData(CEthernetIP ethernetIP, ushort minSize)
        {
            // Polls for up to five seconds. On timeout the current size is returned, so the
            // assertion fails on the short size instead of hanging.
            SpinWait.SpinUntil(() => ethernetIP.GetDataSize() >= minSize, 5000);
            return ethernetIP.GetDataSize();
        }

        private static string ReadAddress(int offset)
        {
            return new IPAddress(new[] { CEthernetIP.data[offset + 3], CEthernetIP.data[offset + 2], CEthernetIP.data[offset + 1], CEthernetIP.data[offset] }).ToString();
        }

        [Fact]
        public void DeviceSettings_EtherNetIPStage_SetsStaticIPAndWritesTheNewSettings()
        {
            // The device starts with Configuration Control 2, which the test expects to equal
            // MODE_DHCP.
            using (DeviceHost devices = new DeviceHost(new[] { "00-02-A2-00-00-21/127.0.0.21" }))
            {
                CEthernetIP ethernetIP = new CEthernetIP(AdapterIp);
                ethernetIP.ReclaimHosts(AdapterIp);
                ethernetIP.IPAddress = "127.0.0.21";

                ethernetIP.SendUCMMTCPIPGetConfigurationControlReq();
                Assert.Equal(4, WaitForData(ethernetIP, 4));
                Assert.Equal(CEthernetIP.MODE_DHCP, ethernetIP.GetRespDataByte());

                Assert.True(ethernetIP.SendUCMMTCPIPSetConfigurationControlReq(CEthernetIP.MODE_STATIC_IP));
                // A set reply carries no attribute data; one byte is expected, the
                // ETH_IP_RESP_PACK_OK answer code.
                Assert.Equal(1, WaitForData(ethernetIP, 1));
                Assert.Equal(CommonUtils.ETH_IP_RESP_PACK_OK, ethernetIP.GetRespDataByte());

                ethernetIP.ResetData();
                ethernetIP.SendUCMMTCPIPGetInterfaceReq();
                // The device returns 22 bytes for attribute 5, and the test needs the first 20:
                // address, mask, gateway and two name servers.
                Assert.True(WaitForData(ethernetIP, 20) >= 20);
                Assert.Equal("127.0.0.21", ReadAddress(0));

                Assert.True(ethernetIP.SendUCMMTCPIPSetInterfaceReq("127.0.0.22", "255.255.0.0", "127.0.0.254"));
                Assert.Equal(1, WaitForData(ethernetIP, 1));
                Assert.Equal(CommonUtils.ETH_IP_RESP_PACK_OK, ethernetIP.GetRespDataByte());

                ethernetIP.ResetData();
                // After the set, the device is reached only at its new address, since DeviceHost
                // picks the device by the local address of each connection.
                ethernetIP.IPAddress = "127.0.0.22";
                ethernetIP.SendUCMMTCPIPGetInterfaceReq();
                Assert.True(WaitForData(ethernetIP, 20) >= 20);
                Assert.Equal("127.0.0.22", ReadAddress(0));
                Assert.Equal("255.255.0.0", ReadAddress(4));
                Assert.Equal("127.0.0.254", ReadAddress(8));

                ethernetIP.ResetData();
                ethernetIP.SendUCMMTCPIPGetConfigurationControlReq();
                Assert.Equal(4, WaitForData(ethernetIP, 4));
                Assert.Equal(CEthernetIP.MODE_STATIC_IP, ethernetIP.GetRespDataByte());
            }
        }

        /// <summary>
        /// CEthernetIP's own handler, with the events it is given recorded. Call it after
        /// CEthernetIP's constructor, which registers the handler alone.
        /// </summary>
        private static ConcurrentQueue<int[]> RecordEvents()
        {
            ConcurrentQueue<int[]> events = new ConcurrentQueue<int[]>();
            EtIPAdapter.EtIPAdapter.RegisterEventCallBack((nEvent, nParam1, nParam2) =>
            {
                CEthernetIP.LogEvent(nEvent, nParam1, nParam2);
                // Only the event and its first parameter are kept; for a received response that
                // parameter is the request id.
                events.Enqueue(new[] { nEvent, nParam1 });
            });
            return events;
        }

        private static int[] WaitForEvent(ConcurrentQueue<int[]> events)
        {
            // If nothing arrives within five seconds, TryDequeue fails and so does the assertion.
            SpinWait.SpinUntil(() => !events.IsEmpty, 5000);
            Assert.True(events.TryDequeue(out int[] ev));
            return ev;
        }

        [Fact]
        public void ErrorPaths_NoDevice_RefusedRequest_BadAddress_NoReply()
        {
            using (DeviceHost devices = new DeviceHost(new[] { "00-02-A2-00-00-31/127.0.0.31" }))
            {
                CEthernetIP ethernetIP = new CEthernetIP(AdapterIp);
                ConcurrentQueue<int[]> events = RecordEvents();

                // No device on that address
                ethernetIP.IPAddress = "127.0.0.39";
                ethernetIP.SendUCMMTCPIPGetInterfaceReq();
                Assert.Equal((int)LogEventType.NM_REQUEST_FAILED_INVALID_NETWORK_PATH, WaitForEvent(events)[0]);
                Assert.Equal(0, ethernetIP.GetDataSize());

                // An attribute the device lacks: general status and its CIPErrorCodes text
                EtIPObjectRequest request = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();
                request.networkPath = "127.0.0.31";
                request.bService = CIPServices.SVC_GET_ATTR_SINGLE;
                request.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;
                request.iInstance = CEthernetIP.DEFAULT_INSTANCE;
                // The device serves only attributes 3 and 5 of this class, so attribute 7 draws
                // CIP status 0x14.
                request.iAttribute = 7;
                request.iMember = UInt32.MaxValue;
                int id = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref request);
                // Codes below 256 mean a refused request, as the last tests rely on; an accepted
                // request gets an id from 256 up.
                Assert.True(id >= 256);
                Assert.Equal(new[] { (int)LogEventType.NM_REQUEST_RESPONSE_RECEIVED, id }, WaitForEvent(events));
                EtIPObjectResponse response = EtIPAdapter.EtIPAdapter.CreateEtIPObjectResponse();
                EtIPAdapter.EtIPAdapter.GetUnconnectedResponse(id, ref response);
                Assert.Equal(CIPErrorCodes.ROUTER_ERROR_ATTR_NOT_SUPPORTED, response.bGeneralStatus);
                Assert.Equal("Attribute is undefined", response.errorDescription);
                Assert.Equal(CommonUtils.ETH_IP_RESP_PACK_ERROR, ethernetIP.GetRespDataByte());

                // Right after ResetData a set carries no data: the device refuses it
                ethernetIP.IPAddress = "127.0.0.31";
                ethernetIP.ResetData();
                // The send itself succeeds. The device finds fewer data bytes than the four of
                // Configuration Control and answers with status 0x13, which is stored as a
                // one-byte error.
                Assert.True(ethernetIP.SendUCMMTCPIPSetConfigurationControlReq(CEthernetIP.MODE_STATIC_IP));
                Assert.Equal((int)LogEventType.NM_REQUEST_RESPONSE_RECEIVED, WaitForEvent(events)[0]);
                Assert.Equal(1, ethernetIP.GetDataSize());
                Assert.Equal(CommonUtils.ETH_IP_RESP_PACK_ERROR, ethernetIP.GetRespDataByte());

                // A gateway that doesn't split: nothing is sent, the device keeps its settings
                ethernetIP.SendUCMMTCPIPGetInterfaceReq();
                Assert.Equal((int)LogEventType.NM_REQUEST_RESPONSE_RECEIVED, WaitForEvent(events)[0]);
                Assert.False(ethernetIP.SendUCMMTCPIPSetInterfaceReq("127.0.0.32", "255.255.0.0", "1.2.3"));
                // Reading back shows the device kept .31 and its /24 mask, and the empty queue
                // after it shows the refused set raised no event.
                ethernetIP.SendUCMMTCPIPGetInterfaceReq();
                Assert.Equal((int)LogEventType.NM_REQUEST_RESPONSE_RECEIVED, WaitForEvent(events)[0]);
                Assert.Equal("127.0.0.31 255.255.255.0", ReadAddress(0) + " " + ReadAddress(4));
                Assert.True(events.IsEmpty);

                // Addresses that don't split into four bytes
                ethernetIP.IPAddress = "";
                Assert.False(ethernetIP.SendUCMMTCPIPSetInterfaceReq("", "255.255.255.0", "0.0.0.0"));
                // 256 fails only because it does not fit in a byte; the number of parts is right.
                Assert.False(ethernetIP.SendUCMMTCPIPSetInterfaceReq("127.0.0.40", "255.255.256.0", "0.0.0.0"));
                Assert.False(ethernetIP.SendUCMMTCPIPSetInterfaceReq("127.0.0.40", "255.255.255.0", "1.2.3"));
            }
        }

        [Fact]
        public void RequestsTheAdapterCannotTake_ReturnACodeAndCallNothingBack()
        {
            // No device is started, so any request below that got through would end in an event.
            CEthernetIP ethernetIP = new CEthernetIP(AdapterIp);
            ConcurrentQueue<int[]> events = RecordEvents();
            EtIPObjectRequest request = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();
            request.networkPath = "127.0.0.41";
            // A data size of 1503 bytes, a host name instead of an address, and any request after
            // AdapterStop are each expected to be refused with a code below 256.
            request.iDataSize = 1503;
            Assert.True(EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref request) < 256);
            request.iDataSize = 0;
            request.networkPath = "device.local";
            Assert.True(EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref request) < 256);
            request.networkPath = "127.0.0.41";
            EtIPAdapter.EtIPAdapter.AdapterStop();
            Assert.True(EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref request) < 256);

            // Gives a callback that should not come 200 ms to arrive before the queue is checked.
            Thread.Sleep(200);
            Assert.True(events.IsEmpty);
        }

        [Fact]
        public void DeviceThatNeverAnswers_RequestTimesOut()
        {
            // Takes the session, then stays silent. It runs on a thread of its own: a busy thread
            // pool could hold the session reply past the timeout.
            TcpListener silent = new TcpListener(IPAddress.Parse("127.0.0.51"), EtIPAdapter.EtIPAdapter.ETHERNET_IP_PORT);
            silent.Start();
            Task.Factory.StartNew(() =>
            {
                NetworkStream stream = silent.AcceptTcpClient().GetStream();
                // 28 bytes are the 24-byte encapsulation header and the 4 bytes of RegisterSession
                // data. Setting byte 4 gives session handle 1 in the echoed reply; the SendRRData
                // that follows is never read.
                byte[] registerSession = new byte[28];
                stream.ReadExactly(registerSession);
                registerSession[4] = 1;
                stream.Write(registerSession);
            }, TaskCreationOptions.LongRunning);
            try
            {
                CEthernetIP ethernetIP = new CEthernetIP(AdapterIp);
                ConcurrentQueue<int[]> events = RecordEvents();
                EtIPObjectRequest request = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();
                request.networkPath = "127.0.0.51";
                request.bService = CIPServices.SVC_GET_ATTR_SINGLE;
                request.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;
                request.iInstance = CEthernetIP.DEFAULT_INSTANCE;
                request.iAttribute = CEthernetIP.ATTRIBUTE_CONF_CONTROL;
                request.iMember = UInt32.MaxValue;
                // One second, well inside WaitForEvent's five, so the timeout event comes before
                // the wait gives up.
                request.lExplicitMessageTimeout = 1000;
                int id = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref request);

                Assert.Equal(new[] { (int)LogEventType.NM_REQUEST_TIMED_OUT, id }, WaitForEvent(events));
                Assert.Equal(0, ethernetIP.GetDataSize());
            }
            finally
            {
                // Stopped in finally so that the port at .51 is freed even when an assertion
                // fails.
                silent.Stop();
            }
        }
    }
}

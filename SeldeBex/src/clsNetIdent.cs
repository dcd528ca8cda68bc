/*
 * Runs NetIdent discovery over UDP from one socket bound to the adapter address on the master
 * port. StartNetIdentMaster blocks in a receive loop. It turns each full-length packet into a
 * cNetIdentStruct with text fields and raises the identify or set-address event according to its
 * opcode. The Send methods broadcast requests to the slave port from the same socket. A
 * set-address request leaves its progress window in a field, and the loop tells that window when
 * the set-address reply arrives. If the constructor could not open the socket, sends do nothing
 * and StartNetIdentMaster raises NetIdentMasterKO and returns.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace SeldeBex
{
    /// <summary>
    /// NetIdent master: broadcasts identify and set-address requests from the adapter's address
    /// and raises an event for each reply. The socket is opened by the constructor, the replies
    /// are received by StartNetIdentMaster on the master's thread until Dispose.
    /// </summary>
    public class clsNetIdent : IDisposable
    {
        public delegate void NetIdentReplyHandler(cNetIdentStruct d_NetIdent);
        public delegate void NetIdentMasterKOHandler();

        /// <summary>
        /// Raised on the thread running StartNetIdentMaster, not on the thread that sent the
        /// request.
        /// </summary>
        public event NetIdentReplyHandler NetIdentIdentifyReply;
        public event NetIdentReplyHandler NetIdentSetAddrReply;
        public event NetIdentMasterKOHandler NetIdentMasterKO;

        // Eth/IP master port number sent in the master port field (see NID_FLAG_MASTER_PORT_NUMBER)
        private const int ETHERNET_IP_MASTER_PORT = 44818;

        private UdpClient udpMaster;
        private byte[] masterIpAddress;
        /// <summary>
        /// Volatile because Dispose writes it on a different thread from the receive loop that
        /// reads it.
        /// </summary>
        private volatile bool disposed;
        // Progress window of the pending set-address request, told when the reply arrives
        private SetNetIdentProgressBar setAddrPbWindow;

        public clsNetIdent(string adapterIp)
        {
            try
            {
                IPAddress adapterAddress = IPAddress.Parse(adapterIp);
                masterIpAddress = adapterAddress.GetAddressBytes();
                // Binding to the adapter address rather than to any address makes requests carry
                // that source, which SendNetIdentPacket also writes at offset 24, and ties the
                // socket to that adapter.
                udpMaster = new UdpClient(new IPEndPoint(adapterAddress, CommonUtils.NETIDENT_MASTER_PORT));
                // Without it, sending to the broadcast address fails with a SocketException.
                udpMaster.EnableBroadcast = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                udpMaster = null;
            }
        }

        /// <summary>
        /// Body of the master's thread: receives replies until Dispose closes the socket.
        /// </summary>
        public void StartNetIdentMaster()
        {
            if (udpMaster == null)
            {
                if (NetIdentMasterKO != null)
                    NetIdentMasterKO();
                return;
            }

            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (!disposed)
            {
                try
                {
                    byte[] packet = udpMaster.Receive(ref remote);
                    // Datagrams of any other length are dropped without notice, so only the full
                    // NetIdent layout reaches the decoder.
                    if (packet.Length == CommonUtils.NETIDENT_PACKET_LENGTH)
                        HandleNetIdentPacket(packet);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException e)
                {
                    // Close during a blocking Receive ends it with a SocketException or an
                    // ObjectDisposedException. After Dispose, either one ends the loop quietly; a
                    // SocketException before Dispose is logged and receiving goes on.
                    if (!disposed)
                        Console.WriteLine(e.ToString());
                }
            }
        }

        private void HandleNetIdentPacket(byte[] packet)
        {
            cNetIdentStruct d_NetIdent = new cNetIdentStruct(packet);
            d_NetIdent.dData.MagicCookie = Encoding.ASCII.GetString(d_NetIdent.dStruct.D_magicCookie);
            d_NetIdent.dData.Flags = BinaryPrimitives.ReadUInt32LittleEndian(d_NetIdent.dStruct.D_flags);
            d_NetIdent.dData.DevEthAddress = string.Join(CommonUtils.MACADDRESS_BYTES_SEPARATOR, d_NetIdent.dStruct.D_ethernetAddress.Select(b => b.ToString("X2")));
            d_NetIdent.dData.DevIpAddress = new IPAddress(d_NetIdent.dStruct.D_ipAddress).ToString();
            // The name field is zero-terminated, and with no zero byte the whole field is taken.
            // For "EipDevice 1" followed by zeros, IndexOf gives 11 and the name is those 11
            // characters.
            int nameLength = Array.IndexOf(d_NetIdent.dStruct.D_deviceName, (byte)0);
            d_NetIdent.dData.DevName = Encoding.ASCII.GetString(d_NetIdent.dStruct.D_deviceName, 0, nameLength < 0 ? d_NetIdent.dStruct.D_deviceName.Length : nameLength);

            // Opcodes other than the two replies, requests included, raise nothing.
            switch ((NetIdentMsgType)BinaryPrimitives.ReadInt32LittleEndian(d_NetIdent.dStruct.D_opCode))
            {
                case NetIdentMsgType.NETIDENTIDENTIFYREPLY:
                    if (NetIdentIdentifyReply != null)
                        NetIdentIdentifyReply(d_NetIdent);
                    break;
                case NetIdentMsgType.NETIDENTSETADDRREPLY:
                    if (NetIdentSetAddrReply != null)
                        NetIdentSetAddrReply(d_NetIdent);
                    // Called after the handlers, so the window learns of the reply only once they
                    // have run.
                    SetAddrProcessFinished();
                    break;
            }
        }

        // Kept out of the receive loop (and not inlined there): it names a WPF type
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAddrProcessFinished()
        {
            if (setAddrPbWindow != null)
                setAddrPbWindow.SetProcessFinished();
        }

        public void SendNetIdentIdentifyReqMessage()
        {
            SendNetIdentPacket(NetIdentMsgType.NETIDENTIDENTIFYREQ, CommonUtils.NETIDENT_IDENTIFY_TRANSACTION_ID, 0, null, null, null, null);
        }

        public void SendNetIdentSetIpAddressReqMessage(byte[] ipAddress, byte[] ethernetAddress, byte[] serialNumber, byte[] deviceType, ushort secsTimeout, SetNetIdentProgressBar pbWindow)
        {
            setAddrPbWindow = pbWindow;
            pbWindow.StartPhase1(secsTimeout);
            // The arrays are copied unchanged to their offsets: IP address 4 bytes at 32, Ethernet
            // address 6 at 36, serial number 4 at 42 and device type 4 at 46. Each array must
            // therefore already have its field's size and byte order.
            SendNetIdentPacket(NetIdentMsgType.NETIDENTSETADDRREQ, CommonUtils.NETIDENT_SET_ADDR_TRANSACTION_ID, CommonUtils.NETIDENT_SET_ADDR_FLAGS, ipAddress, ethernetAddress, serialNumber, deviceType);
        }

        /// <summary>
        /// Broadcasts one request to the slave port; the fields are laid out in cNetIdentStruct's
        /// read order, 4-byte numbers little-endian, addresses in network order.
        /// </summary>
        private void SendNetIdentPacket(NetIdentMsgType opCode, int transactionId, int flags, byte[] ipAddress, byte[] ethernetAddress, byte[] serialNumber, byte[] deviceType)
        {
            if (udpMaster == null)
                return;

            byte[] packet = new byte[CommonUtils.NETIDENT_PACKET_LENGTH];
            Encoding.ASCII.GetBytes(CommonUtils.NETIDENT_MAGIC_COOKIE, 0, 4, packet, 0);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4), CommonUtils.NETIDENT_VERSION_NUMBER);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(8), (int)opCode);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(12), transactionId);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(16), flags);
            // error code (20) stays 0
            masterIpAddress.CopyTo(packet, 24);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(28), ETHERNET_IP_MASTER_PORT);
            // Null arrays, as in an identify request, leave their fields zero.
            ipAddress?.CopyTo(packet, 32);
            ethernetAddress?.CopyTo(packet, 36);
            serialNumber?.CopyTo(packet, 42);
            deviceType?.CopyTo(packet, 46);
            // device name (50) and address switch (114) stay 0

            try
            {
                udpMaster.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, CommonUtils.NETIDENT_SLAVE_PORT));
            }
            catch (Exception e)
            {
                // A failed send is only logged: the caller is not told, and a set-address progress
                // window that was already started keeps waiting.
                Console.WriteLine(e.ToString());
            }
        }

        public void Dispose()
        {
            // Set before Close so that the receive loop treats the exception Close causes as the
            // end, not as an error.
            disposed = true;
            if (udpMaster != null)
                udpMaster.Close();
        }
    }
}

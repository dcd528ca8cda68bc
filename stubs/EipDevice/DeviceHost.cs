// Stand-in for netX devices on the network, which can't be had here: each Device answers NetIdent
// (UDP 25383) and EtherNet/IP explicit requests (TCP 44818) for its own IP address, and only to
// loopback peers, so that nothing it sends leaves this machine.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EipDevice
{
    public class Device
    {
        public readonly string Name;
        public readonly uint SerialNumber;
        // Ethernet Link (0xF6) attribute 3
        public readonly byte[] MacAddress;
        // TCP/IP Interface (0xF5) attribute 3; starts at DHCP
        public readonly byte[] ConfigurationControl = { 2, 0, 0, 0 };
        // TCP/IP Interface attribute 5: IP address, subnet mask, gateway, two name servers as CIP
        // UDINTs (little-endian), and an empty domain name (CIP STRING)
        public readonly byte[] InterfaceConfiguration = new byte[22];

        public Device(string spec, int number)
        {
            string[] parts = spec.Split('/');
            MacAddress = parts[0].Split('-').Select(part => Convert.ToByte(part, 16)).ToArray();
            if (MacAddress.Length != 6 || parts.Length != 2)
                throw new ArgumentException("expected MAC/IP, e.g. 00-02-A2-00-00-01/127.0.0.11: " + spec);
            Name = "EipDevice " + number;
            SerialNumber = (uint)number;
            IpAddress = IPAddress.Parse(parts[1]);
            SubnetMask = IPAddress.Parse("255.255.255.0");
            Gateway = IPAddress.Any;
        }

        public IPAddress IpAddress { get { return GetAddress(0); } set { SetAddress(0, value); } }
        public IPAddress SubnetMask { get { return GetAddress(4); } set { SetAddress(4, value); } }
        public IPAddress Gateway { get { return GetAddress(8); } set { SetAddress(8, value); } }

        private IPAddress GetAddress(int offset)
        {
            return new IPAddress(InterfaceConfiguration.Skip(offset).Take(4).Reverse().ToArray());
        }

        private void SetAddress(int offset, IPAddress address)
        {
            address.GetAddressBytes().Reverse().ToArray().CopyTo(InterfaceConfiguration, offset);
        }

        public override string ToString()
        {
            return Name + " " + BitConverter.ToString(MacAddress) + " IP " + IpAddress + " mask " + SubnetMask + " gateway " + Gateway;
        }
    }

    public class DeviceHost : IDisposable
    {
        public const int NETIDENT_SLAVE_PORT = 25383;
        public const int ETHERNET_IP_PORT = 44818;
        private const int NETIDENT_PACKET_LENGTH = 118;
        private const int NETIDENT_IDENTIFY_REQ = 1;
        private const int NETIDENT_SET_ADDR_REQ = 3;
        // device type, serial number, Ethernet address and IP address valid
        private const uint NETIDENT_REPLY_FLAGS = 2 | 4 | 8 | 16;
        private const ushort DEVICE_TYPE = 1;

        private const byte SVC_GET_ATTR_SINGLE = 0x0e;
        private const byte SVC_SET_ATTR_SINGLE = 0x10;
        private const byte STATUS_PATH_DESTINATION_UNKNOWN = 0x05;
        private const byte STATUS_SERVICE_NOT_SUPPORTED = 0x08;
        private const byte STATUS_NOT_ENOUGH_DATA = 0x13;
        private const byte STATUS_ATTRIBUTE_NOT_SUPPORTED = 0x14;

        // Locked while a request is served
        public readonly List<Device> Devices;
        private readonly UdpClient netIdent;
        private readonly TcpListener etherNetIP;
        private int lastSession;

        /// <summary>
        /// One device per "MAC/IP" spec, named EipDevice 1, EipDevice 2, ...
        /// </summary>
        public DeviceHost(IEnumerable<string> specs)
        {
            Devices = specs.Select((spec, index) => new Device(spec, index + 1)).ToList();
            netIdent = new UdpClient(new IPEndPoint(IPAddress.Any, NETIDENT_SLAVE_PORT));
            etherNetIP = new TcpListener(IPAddress.Any, ETHERNET_IP_PORT);
            try
            {
                etherNetIP.Start();
            }
            catch
            {
                netIdent.Close();
                throw;
            }
            StartThread(ServeNetIdent);
            StartThread(AcceptEtherNetIP);
        }

        private static void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            netIdent.Close();
            etherNetIP.Stop();
        }

        private void ServeNetIdent()
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] request;
                try
                {
                    request = netIdent.Receive(ref remote);
                }
                catch (Exception)
                {
                    return;
                }
                if (!IPAddress.IsLoopback(remote.Address) || request.Length != NETIDENT_PACKET_LENGTH)
                    continue;

                int opCode = BinaryPrimitives.ReadInt32LittleEndian(request.AsSpan(8));
                lock (Devices)
                {
                    if (opCode == NETIDENT_IDENTIFY_REQ)
                    {
                        foreach (Device device in Devices)
                            SendNetIdentReply(request, device, remote, "identify");
                    }
                    else if (opCode == NETIDENT_SET_ADDR_REQ)
                    {
                        Device device = Devices.Find(d => d.MacAddress.SequenceEqual(request.Skip(36).Take(6)));
                        if (device != null)
                        {
                            device.IpAddress = new IPAddress(request.AsSpan(32, 4));
                            SendNetIdentReply(request, device, remote, "set address");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The request with the reply opcode and the device's fields: flags (16), IP address (32),
        /// Ethernet address (36), serial number (42), device type (46), name (50).
        /// </summary>
        private void SendNetIdentReply(byte[] request, Device device, IPEndPoint remote, string what)
        {
            byte[] reply = (byte[])request.Clone();
            BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(8), BinaryPrimitives.ReadInt32LittleEndian(request.AsSpan(8)) + 1);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(16), NETIDENT_REPLY_FLAGS);
            device.IpAddress.GetAddressBytes().CopyTo(reply, 32);
            device.MacAddress.CopyTo(reply, 36);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(42), device.SerialNumber);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(46), DEVICE_TYPE);
            Array.Clear(reply, 50, 64);
            Encoding.ASCII.GetBytes(device.Name).CopyTo(reply, 50);
            netIdent.Send(reply, reply.Length, remote);
            Console.WriteLine("NetIdent " + what + " reply to " + remote + ": " + device);
        }

        private void AcceptEtherNetIP()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = etherNetIP.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                StartThread(() => ServeEtherNetIP(client));
            }
        }

        /// <summary>
        /// Serves one connection for the device at the address it was made to: RegisterSession,
        /// SendRRData and UnRegisterSession.
        /// </summary>
        private void ServeEtherNetIP(TcpClient client)
        {
            using (client)
            {
                IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
                IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
                Device device;
                lock (Devices)
                {
                    device = Devices.Find(d => d.IpAddress.Equals(local.Address));
                }
                if (device == null || !IPAddress.IsLoopback(remote.Address))
                    return;

                NetworkStream stream = client.GetStream();
                byte[] header = new byte[24];
                try
                {
                    while (true)
                    {
                        stream.ReadExactly(header);
                        byte[] data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
                        stream.ReadExactly(data);
                        ushort command = BinaryPrimitives.ReadUInt16LittleEndian(header);
                        // RegisterSession gets a fresh handle, but SendRRData is served whatever
                        // session handle its header carries. An EtherNet/IP target checks the
                        // handle and answers an unregistered one with encapsulation status 0x64.
                        if (command == 0x65)
                        {
                            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), (uint)Interlocked.Increment(ref lastSession));
                            SendEncapsulation(stream, header, data);
                        }
                        else if (command == 0x6f)
                        {
                            SendEncapsulation(stream, header, ServeRRData(device, data, remote));
                        }
                        else
                        {
                            // Any other command ends the connection without a reply, which matches
                            // UnRegisterSession. For a command it does not support, an EtherNet/IP
                            // target instead answers with encapsulation status 0x01.
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // closed by the peer, or a malformed request: drop the connection
                }
            }
        }

        private static void SendEncapsulation(NetworkStream stream, byte[] header, byte[] data)
        {
            byte[] packet = new byte[header.Length + data.Length];
            header.CopyTo(packet, 0);
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), (ushort)data.Length);
            data.CopyTo(packet, header.Length);
            stream.Write(packet);
        }

        /// <summary>
        /// Takes the Unconnected Data item (0xB2) of the request and answers with a Null Address
        /// item and an Unconnected Data item holding the CIP reply.
        /// </summary>
        private byte[] ServeRRData(Device device, byte[] rrData, IPEndPoint remote)
        {
            int offset = 8;
            byte[] cipRequest = null;
            for (int item = BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(6)); item > 0; item--)
            {
                int itemLength = BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(offset + 2));
                if (BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(offset)) == 0xb2)
                    cipRequest = rrData.AsSpan(offset + 4, itemLength).ToArray();
                offset += 4 + itemLength;
            }

            byte[] cipReply = ServeCIP(device, cipRequest, remote);
            byte[] reply = new byte[16 + cipReply.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(6), 2);
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(12), 0xb2);
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(14), (ushort)cipReply.Length);
            cipReply.CopyTo(reply, 16);
            return reply;
        }

        /// <summary>
        /// Get_Attribute_Single and Set_Attribute_Single on the device's three attributes. The
        /// reply: service | 0x80, reserved, general status, no extended status, then the data.
        /// </summary>
        private byte[] ServeCIP(Device device, byte[] request, IPEndPoint remote)
        {
            byte service = request[0];
            int pathEnd = 2 + 2 * request[1];
            uint classId = 0, instance = 0, attribute = 0;
            for (int offset = 2; offset < pathEnd;)
            {
                byte segment = request[offset];
                uint value;
                if ((segment & 3) == 0)
                {
                    value = request[offset + 1];
                    offset += 2;
                }
                else if ((segment & 3) == 1)
                {
                    value = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(offset + 2));
                    offset += 4;
                }
                else
                {
                    value = BinaryPrimitives.ReadUInt32LittleEndian(request.AsSpan(offset + 2));
                    offset += 6;
                }
                switch (segment & 0xfc)
                {
                    case 0x20: classId = value; break;
                    case 0x24: instance = value; break;
                    case 0x30: attribute = value; break;
                }
            }
            byte[] data = request.AsSpan(pathEnd).ToArray();

            byte status = 0;
            byte[] replyData = new byte[0];
            lock (Devices)
            {
                byte[] value = null;
                if (instance == 1 && classId == 0xf5 && attribute == 3)
                    value = device.ConfigurationControl;
                else if (instance == 1 && classId == 0xf5 && attribute == 5)
                    value = device.InterfaceConfiguration;
                else if (instance == 1 && classId == 0xf6 && attribute == 3)
                    value = device.MacAddress;

                // Set_Attribute_Single is accepted on all three attributes, and surplus bytes are
                // ignored. In CIP the Ethernet Link physical address (attribute 3) is get-only and
                // a set is refused with status 0x0E, and surplus data is refused with status 0x15.
                if (instance != 1 || (classId != 0xf5 && classId != 0xf6))
                    status = STATUS_PATH_DESTINATION_UNKNOWN;
                else if (service != SVC_GET_ATTR_SINGLE && service != SVC_SET_ATTR_SINGLE)
                    status = STATUS_SERVICE_NOT_SUPPORTED;
                else if (value == null)
                    status = STATUS_ATTRIBUTE_NOT_SUPPORTED;
                else if (service == SVC_GET_ATTR_SINGLE)
                    replyData = (byte[])value.Clone();
                else if (data.Length < value.Length)
                    status = STATUS_NOT_ENOUGH_DATA;
                else
                    Array.Copy(data, value, value.Length);
                Console.WriteLine("EtherNet/IP service 0x" + service.ToString("X2") + " class 0x" + classId.ToString("X2") + " instance " + instance + " attribute " + attribute + " from " + remote + ": status 0x" + status.ToString("X2") + "; " + device);
            }

            byte[] reply = new byte[4 + replyData.Length];
            reply[0] = (byte)(service | 0x80);
            reply[2] = status;
            replyData.CopyTo(reply, 4);
            return reply;
        }
    }
}

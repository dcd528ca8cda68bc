namespace EtIPAdapter
{
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// EtherNet/IP client for unconnected explicit requests: each request is sent on a thread of
    /// its own over TCP (RegisterSession, then SendRRData), its reply is kept under the request ID
    /// and the registered callback is told with NM_REQUEST_RESPONSE_RECEIVED.
    /// </summary>
    public static class EtIPAdapter
    {
        public delegate void LogEventCallbackType(int nEvent, int nParam1, int nParam2);

        public const int ETHERNET_IP_PORT = 44818;
        /// <summary>
        /// Explicit-message timeout in ms given to a new request.
        /// </summary>
        public const uint DEFAULT_EXPLICIT_MESSAGE_TIMEOUT = 10000;

        // SizeConst of the ByValArray buffers of EtIPObjectRequest and EtIPObjectResponse
        private const int MAX_REQUEST_DATA_SIZE = 1502;
        private const int MAX_RESPONSE_DATA_SIZE = 0x5de;
        private const int MAX_EXTENDED_STATUS_SIZE = 0x2ef;

        // Encapsulation commands and common packet format item types
        private const ushort ENCAP_CMD_REGISTER_SESSION = 0x65;
        private const ushort ENCAP_CMD_UNREGISTER_SESSION = 0x66;
        private const ushort ENCAP_CMD_SEND_RR_DATA = 0x6f;
        private const int ENCAP_HEADER_SIZE = 24;
        private const ushort CPF_ITEM_NULL_ADDRESS = 0x00;
        private const ushort CPF_ITEM_UNCONNECTED_DATA = 0xb2;

        // Request IDs start above the error codes, which are all below 256
        private const int FIRST_REQUEST_ID = 256;

        private static readonly object sync = new object();
        private static LogEventCallbackType eventCallback;
        private static bool started;
        // Raised by every stop, so that requests still running then are dropped
        private static int generation;
        private static int lastRequestId = FIRST_REQUEST_ID - 1;
        private static IPEndPoint hostEndPoint;
        private static readonly Dictionary<int, EtIPObjectResponse> responses = new Dictionary<int, EtIPObjectResponse>();

        public static void RegisterEventCallBack(LogEventCallbackType callback)
        {
            eventCallback = callback;
        }

        public static void AdapterStart()
        {
            lock (sync)
            {
                started = true;
            }
        }

        /// <summary>
        /// Drops the kept replies and those of the requests still running.
        /// </summary>
        public static void AdapterStop()
        {
            lock (sync)
            {
                started = false;
                generation++;
                responses.Clear();
            }
        }

        /// <summary>
        /// Requests leave from this address (as BitConverter.ToUInt32 gives of its bytes) and
        /// local port, 0 for any.
        /// </summary>
        public static void ClaimHostIPAddress(uint lHostIPAddress, ushort iHostPort)
        {
            hostEndPoint = new IPEndPoint(new IPAddress(BitConverter.GetBytes(lHostIPAddress)), iHostPort);
        }

        public static void ClaimAllHostIPAddress()
        {
            hostEndPoint = new IPEndPoint(IPAddress.Any, 0);
        }

        public static void UnclaimAllHostIPAddress()
        {
            hostEndPoint = null;
        }

        public static EtIPObjectRequest CreateEtIPObjectRequest()
        {
            EtIPObjectRequest request = new EtIPObjectRequest();
            request.requestData = new byte[MAX_REQUEST_DATA_SIZE];
            request.lExplicitMessageTimeout = DEFAULT_EXPLICIT_MESSAGE_TIMEOUT;
            return request;
        }

        public static EtIPObjectResponse CreateEtIPObjectResponse()
        {
            EtIPObjectResponse response = new EtIPObjectResponse();
            response.responseData = new byte[MAX_RESPONSE_DATA_SIZE];
            response.extendedStatusData = new ushort[MAX_EXTENDED_STATUS_SIZE];
            return response;
        }

        /// <summary>
        /// Returns the request ID (256 or more), or a CIPErrorCodes value for a request that is
        /// not taken. The request is encoded before the call returns.
        /// </summary>
        public static int SendUnconnectedRequest(ref EtIPObjectRequest request)
        {
            IPAddress target;
            if (!IPAddress.TryParse(request.networkPath, out target) || target.AddressFamily != AddressFamily.InterNetwork)
                return CIPErrorCodes.ROUTER_ERROR_INVALID_DESTINATION;
            if (request.iDataSize > MAX_REQUEST_DATA_SIZE || request.requestData == null || request.iDataSize > request.requestData.Length)
                return CIPErrorCodes.ROUTER_ERROR_TOO_MUCH_DATA;

            byte[] cipRequest = EncodeCIPRequest(request);
            int id;
            int requestGeneration;
            lock (sync)
            {
                if (!started)
                    return CIPErrorCodes.ROUTER_ERROR_DEV_IN_WRONG_STATE;
                id = ++lastRequestId;
                requestGeneration = generation;
            }

            IPEndPoint host = hostEndPoint;
            int timeout = (int)request.lExplicitMessageTimeout;
            Thread requestThread = new Thread(() => RunRequest(id, requestGeneration, host, target, cipRequest, timeout));
            requestThread.IsBackground = true;
            requestThread.Start();
            return id;
        }

        /// <summary>
        /// Hands over the reply kept for request id until the adapter stops; false if there is none.
        /// </summary>
        public static bool GetUnconnectedResponse(int id, ref EtIPObjectResponse response)
        {
            lock (sync)
            {
                return responses.TryGetValue(id, out response);
            }
        }

        /// <summary>
        /// Service, path size in words, padded logical path (class, instance, attribute, then member
        /// unless it is UInt32.MaxValue) and the request data.
        /// </summary>
        private static byte[] EncodeCIPRequest(EtIPObjectRequest request)
        {
            MemoryStream path = new MemoryStream();
            WriteLogicalSegment(path, 0x20, request.iClass);
            WriteLogicalSegment(path, 0x24, request.iInstance);
            WriteLogicalSegment(path, 0x30, request.iAttribute);
            if (request.iMember != UInt32.MaxValue)
                WriteLogicalSegment(path, 0x28, request.iMember);

            MemoryStream cip = new MemoryStream();
            cip.WriteByte(request.bService);
            cip.WriteByte((byte)(path.Length / 2));
            path.WriteTo(cip);
            cip.Write(request.requestData, 0, request.iDataSize);
            return cip.ToArray();
        }

        /// <summary>
        /// 8-bit, 16-bit or 32-bit logical segment; the wider two have a pad byte after the type.
        /// </summary>
        private static void WriteLogicalSegment(MemoryStream path, byte segmentType, uint value)
        {
            if (value <= 0xff)
            {
                path.WriteByte(segmentType);
                path.WriteByte((byte)value);
            }
            else if (value <= 0xffff)
            {
                path.Write(new byte[] { (byte)(segmentType | 1), 0, (byte)value, (byte)(value >> 8) });
            }
            else
            {
                byte[] segment = new byte[6];
                segment[0] = (byte)(segmentType | 2);
                BinaryPrimitives.WriteUInt32LittleEndian(segment.AsSpan(2), value);
                path.Write(segment);
            }
        }

        private static void RunRequest(int id, int requestGeneration, IPEndPoint host, IPAddress target, byte[] cipRequest, int timeout)
        {
            LogEventType result = LogEventType.NM_REQUEST_FAILED_INVALID_NETWORK_PATH;
            EtIPObjectResponse response = CreateEtIPObjectResponse();
            TcpClient client = null;
            bool sessionOpen = false;
            try
            {
                client = host != null ? new TcpClient(host) : new TcpClient(AddressFamily.InterNetwork);
                client.ReceiveTimeout = timeout;
                client.SendTimeout = timeout;
                if (client.ConnectAsync(target, ETHERNET_IP_PORT).Wait(timeout))
                {
                    NetworkStream stream = client.GetStream();
                    SendEncapsulation(stream, ENCAP_CMD_REGISTER_SESSION, 0, new byte[] { 1, 0, 0, 0 });
                    uint session = ReadEncapsulation(stream, out uint status, out byte[] unused);
                    sessionOpen = status == 0 && session != 0;
                    if (sessionOpen)
                    {
                        SendEncapsulation(stream, ENCAP_CMD_SEND_RR_DATA, session, BuildRRData(cipRequest));
                        ReadEncapsulation(stream, out status, out byte[] rrData);
                        DecodeCIPResponse(status, rrData, ref response);
                        result = LogEventType.NM_REQUEST_RESPONSE_RECEIVED;
                        SendEncapsulation(stream, ENCAP_CMD_UNREGISTER_SESSION, session, new byte[0]);
                    }
                }
            }
            catch (Exception e)
            {
                // Before the session is open the path can't be reached; after it, no reply came in time
                Console.WriteLine(e.Message);
                if (sessionOpen && result != LogEventType.NM_REQUEST_RESPONSE_RECEIVED)
                    result = LogEventType.NM_REQUEST_TIMED_OUT;
            }
            finally
            {
                if (client != null)
                    client.Close();
            }

            lock (sync)
            {
                if (requestGeneration != generation)
                    return;
                if (result == LogEventType.NM_REQUEST_RESPONSE_RECEIVED)
                    responses[id] = response;
            }

            LogEventCallbackType callback = eventCallback;
            if (callback != null)
                callback((int)result, id, 0);
        }

        /// <summary>
        /// Interface handle and timeout 0, then a Null Address item and an Unconnected Data item
        /// holding the CIP request.
        /// </summary>
        private static byte[] BuildRRData(byte[] cipRequest)
        {
            byte[] rrData = new byte[16 + cipRequest.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(6), 2);
            BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(8), CPF_ITEM_NULL_ADDRESS);
            BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(12), CPF_ITEM_UNCONNECTED_DATA);
            BinaryPrimitives.WriteUInt16LittleEndian(rrData.AsSpan(14), (ushort)cipRequest.Length);
            cipRequest.CopyTo(rrData, 16);
            return rrData;
        }

        /// <summary>
        /// Reads the Unconnected Data item of a SendRRData reply: reply service, reserved byte,
        /// general status, extended status size in words, the extended status words, the data.
        /// A failed encapsulation or a reply without that item gives ROUTER_ERROR_ENCAP_PROTOCOL.
        /// </summary>
        private static void DecodeCIPResponse(uint encapStatus, byte[] rrData, ref EtIPObjectResponse response)
        {
            int offset = 8;
            int itemCount = encapStatus == 0 && rrData.Length >= offset ? BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(6)) : 0;
            for (int item = 0; item < itemCount && offset + 4 <= rrData.Length; item++)
            {
                ushort itemType = BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(offset));
                int itemLength = BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(offset + 2));
                offset += 4;
                if (itemType == CPF_ITEM_UNCONNECTED_DATA && itemLength >= 4 && offset + itemLength <= rrData.Length)
                {
                    response.bGeneralStatus = rrData[offset + 2];
                    int extendedSize = rrData[offset + 3];
                    int dataStart = offset + 4 + 2 * extendedSize;
                    if (dataStart > offset + itemLength)
                        break;
                    response.iExtendedStatusDataSize = (ushort)extendedSize;
                    for (int index = 0; index < extendedSize; index++)
                        response.extendedStatusData[index] = BinaryPrimitives.ReadUInt16LittleEndian(rrData.AsSpan(offset + 4 + 2 * index));
                    response.iExtendedStatus = extendedSize > 0 ? response.extendedStatusData[0] : (ushort)0;
                    response.iDataSize = (ushort)Math.Min(offset + itemLength - dataStart, MAX_RESPONSE_DATA_SIZE);
                    Array.Copy(rrData, dataStart, response.responseData, 0, response.iDataSize);
                    if (response.bGeneralStatus != 0)
                        response.errorDescription = GetErrorDescription(response.bGeneralStatus);
                    return;
                }
                offset += itemLength;
            }
            response.bGeneralStatus = CIPErrorCodes.ROUTER_ERROR_ENCAP_PROTOCOL;
            response.errorDescription = GetErrorDescription(response.bGeneralStatus);
        }

        /// <summary>
        /// The Description of the CIPErrorCodes constant of that value.
        /// </summary>
        private static string GetErrorDescription(int generalStatus)
        {
            foreach (FieldInfo field in typeof(CIPErrorCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.IsLiteral && (int)field.GetRawConstantValue() == generalStatus)
                {
                    return field.GetCustomAttribute<DescriptionAttribute>().Description;
                }
            }
            return "";
        }

        /// <summary>
        /// Header: command, length, session handle, status, sender context (8), options.
        /// </summary>
        private static void SendEncapsulation(NetworkStream stream, ushort command, uint session, byte[] data)
        {
            byte[] packet = new byte[ENCAP_HEADER_SIZE + data.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(0), command);
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), (ushort)data.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), session);
            data.CopyTo(packet, ENCAP_HEADER_SIZE);
            stream.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Reads one encapsulation packet and returns its session handle.
        /// </summary>
        private static uint ReadEncapsulation(NetworkStream stream, out uint status, out byte[] data)
        {
            byte[] header = new byte[ENCAP_HEADER_SIZE];
            stream.ReadExactly(header);
            status = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
            data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
            stream.ReadExactly(data);
            return BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
        }
    }
}

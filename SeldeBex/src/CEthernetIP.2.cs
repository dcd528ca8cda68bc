/*
 * Wraps the EtIPAdapter library to read the MAC address and to read and write the TCP/IP settings
 * of one EtherNet/IP device, addressed through IPAddress. Each Send method posts an unconnected
 * request and returns at once. The reply arrives later through the static LogEvent callback, which
 * copies it into the static data buffer and then sets dataSize. A caller polls GetDataSize until
 * it is nonzero and then reads data. For a Set, the matching Get must come first, because each Set
 * patches the bytes that Get returned and sends them back. Data and dataSize are static, so every
 * instance shares one buffer.
 */
using System;
using EtIPAdapter;
using System.Net;

namespace SeldeBex
{
    class CEthernetIP
    {
        /// <summary>
        /// Starts the adapter with LogEvent registered as its event callback. It then claims the
        /// host address given as text, or every host address when the text is null, empty or
        /// whitespace.
        /// </summary>
        public CEthernetIP(string AdapterIpStringForm)
        {
            // Every request uses IPAddress as its network path, so callers must set it to the
            // target device before calling any Send method.
            IPAddress = String.Empty;
            //create eip adapter instance
            dataSize = 0;
            // The shared static buffer is replaced by a new 100-byte array, so each construction
            // also discards whatever reply an earlier instance had stored.
            data = new byte[MAX_DATA_BYTES];

            
            EtIPAdapter.EtIPAdapter.RegisterEventCallBack(AppNotify);
            EtIPAdapter.EtIPAdapter.AdapterStart();

            //check if we have a valid ip address scanning the adapter
            if (!String.IsNullOrWhiteSpace(AdapterIpStringForm))
            {
                // The four address bytes are read as one Int32 in host byte order. On a
                // little-endian machine, a.b.c.d becomes d<<24 | c<<16 | b<<8 | a. IPAddress.Parse
                // throws FormatException for text that is not an address.
                UInt32 value = (UInt32)BitConverter.ToInt32(System.Net.IPAddress.Parse(AdapterIpStringForm).GetAddressBytes(), 0);
                EtIPAdapter.EtIPAdapter.ClaimHostIPAddress(value, 0);
            }
            else
            {
                EtIPAdapter.EtIPAdapter.ClaimAllHostIPAddress();
            }
        }

        /// <summary>
        /// Kept in a static field so the delegate handed to RegisterEventCallBack stays reachable,
        /// and cannot be collected, while the adapter may still call it.
        /// </summary>
        private static EtIPAdapter.EtIPAdapter.LogEventCallbackType AppNotify = new EtIPAdapter.EtIPAdapter.LogEventCallbackType(LogEvent);

        /// <summary>
        /// Service codes placed in bService: the first reads one attribute and the second writes
        /// one.
        /// </summary>
        public const byte SERVICE_GET_ATTRIBUTE = 0x0E;
        public const byte SERVICE_SET_ATTRIBUTE = 0x10;

        public const uint DEFAULT_INSTANCE = 1;

        /// <summary>
        /// Class codes of the TCP/IP Interface object and, further down, the Ethernet Link object.
        /// Each is paired with the attribute codes used against it.
        /// </summary>
        public const uint OBJ_TCP_IP_INTERFACE = 0xF5;
        public const uint ATTRIBUTE_CONF_CONTROL = 0x03;
        public const uint CONF_CONTROL_RESPONSE_BYTES = 4;
        public const uint SET_PACKETS_RESPONSE_BYTES = 1;
        public const uint ATTRIBUTE_TCP_IP_INTERFACE = 0x05;
        public const uint TCP_IP_INTERFACE_RESPONSE_MIN_BYTES = 20;

        public const uint OBJ_ETHERNET_LINK = 0xF6;
        public const uint ATTRIBUTE_PHYSICAL_ADDRESS = 0x03;
        public const uint PHYSICAL_ADDRESS_RESPONSE_MIN_BYTES = 6;

        /// <summary>
        /// Values written into byte 0 of the configuration-control data by
        /// SendUCMMTCPIPSetConfigurationControlReq.
        /// </summary>
        public const byte MODE_STATIC_IP = 0x00;
        public const byte MODE_BOOTP = 0x01;
        public const byte MODE_DHCP = 0x02;

        const uint NM_INVALID_MEMBER = 0xFFFFFFFF;
        /// <summary>
        /// A SendUnconnectedRequest result below this bound is treated as an error code, and any
        /// result at or above it as a request ID.
        /// </summary>
        const uint NM_REQUEST_ERROR_RANGE = 256;

        /// <summary>
        /// Static and overwritten by every send, so it only ever holds the result of the most
        /// recent request from any instance.
        /// </summary>
        static int gRequest = 0;
        string ipAddress;

        public string IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        /// <summary>
        /// Length of the shared buffer and the most bytes LogEvent copies from one reply. Longer
        /// replies are cut to this length.
        /// </summary>
        public const int MAX_DATA_BYTES = 100;
        
        static UInt16 dataSizeValue = 0;

        /// <summary>
        /// Zero means no reply has been stored since the last ResetData. Set methods also use it as
        /// the count of bytes to send back.
        /// </summary>
        public static UInt16 dataSize
        {
            get { return dataSizeValue; }
            set { dataSizeValue = value; }
        }
        static Byte[] dataBuffer = null;

        public static Byte[] data
        {
            get { return dataBuffer; }
            set { dataBuffer = value; }
        }

        /// <summary>
        /// Byte offsets of the IP address, subnet mask and gateway in the TCP/IP interface data.
        /// Each field's octets sit in reverse order, so octet 0 is at the highest offset of its
        /// four bytes.
        /// </summary>
        public const int POS_IP_ADDRESS_OCTET_0 = 3;
        public const int POS_IP_ADDRESS_OCTET_1 = 2;
        public const int POS_IP_ADDRESS_OCTET_2 = 1;
        public const int POS_IP_ADDRESS_OCTET_3 = 0;

        public const int POS_SUBNET_OCTET_0 = 7;
        public const int POS_SUBNET_OCTET_1 = 6;
        public const int POS_SUBNET_OCTET_2 = 5;
        public const int POS_SUBNET_OCTET_3 = 4;

        public const int POS_GATEWAY_OCTET_0 = 11;
        public const int POS_GATEWAY_OCTET_1 = 10;
        public const int POS_GATEWAY_OCTET_2 = 9;
        public const int POS_GATEWAY_OCTET_3 = 8;

        /// <summary>
        /// Indices into the four-byte arrays returned by CommonUtils.SplitNetAddress.
        /// </summary>
        public const int POS_ARR_OCTET_0 = 0;
        public const int POS_ARR_OCTET_1 = 1;
        public const int POS_ARR_OCTET_2 = 2;
        public const int POS_ARR_OCTET_3 = 3;

        public const int POS_MACADDR_OCTET_0 = 0;
        public const int POS_MACADDR_OCTET_1 = 1;
        public const int POS_MACADDR_OCTET_2 = 2;
        public const int POS_MACADDR_OCTET_3 = 3;
        public const int POS_MACADDR_OCTET_4 = 4;
        public const int POS_MACADDR_OCTET_5 = 5;

        public const int MAX_NUM_EIP_DEVICES = 255;

        /// <summary>
        /// Runs for every adapter event, and nParam1 carries the request ID. Only
        /// RA_RESPONSE_RECEIVED writes the shared buffer; the other events are only logged. Any
        /// exception is written to the console instead of propagating back into the adapter's call.
        /// </summary>
        public static void LogEvent(int nEvent, int nParam1, int nParam2)
        {
            try
            {
                EtIPAdapter.LogEventType eEvent = (EtIPAdapter.LogEventType)nEvent;

                switch (eEvent)
                {
                    case EtIPAdapter.LogEventType.RA_NETWORK_PATH_ERROR:
                        Console.WriteLine("Request {0} failed - invalid network path", nParam1); 
                        break;
                    case EtIPAdapter.LogEventType.RA_TIMEOUT_ERROR:
                        Console.WriteLine("Request {0} failed - timed out waiting for response", nParam1);
                        break;
                    case EtIPAdapter.LogEventType.RA_RESPONSE_RECEIVED:
                        Console.WriteLine("Request {0} successful response (NM_REQUEST_RESPONSE_RECEIVED) received", nParam1);
                        EtIPAdapter.EtIPObjectResponse ObjectResponse = EtIPAdapter.EtIPAdapter.CreateEtIPObjectResponse();

                        EtIPAdapter.EtIPAdapter.GetUnconnectedResponse(nParam1, ref ObjectResponse);
                        // A nonzero general status stores the one-byte marker 0x88 with dataSize
                        // 1. A polling caller therefore still sees completion, and can tell this
                        // case by GetRespDataByte.
                        if (0 != ObjectResponse.bGeneralStatus)
                        {
                            Console.WriteLine("Error response for request {0}: {1}", nParam1, ObjectResponse.errorDescription);
                            data[0] = 0x88;
                            dataSize = 1;
                        }
                        else
                        {
                            // Callers poll dataSize from their own thread, so it is set only
                            // once the bytes are in place.
                            UInt16 size = ObjectResponse.iDataSize;

                            // Example: a 120-byte reply keeps bytes 0 to 99 and sets dataSize to
                            // 100.
                            if (size > MAX_DATA_BYTES)
                            {
                                size = MAX_DATA_BYTES;
                            }

                            for (int i = 0; i < size; i++)
                            {
                                data[i] = ObjectResponse.responseData[i];
                            }

                            // An empty successful reply stores the marker 0x77 with size 1. This
                            // makes dataSize nonzero, so a poller does not keep waiting for a
                            // reply that has already arrived.
                            if (size == 0)
                            {
                                data[0] = 0x77;
                                size = 1;
                            }                              
                            dataSize = size;
                        }                       
                        break;
                    default:
                        Console.WriteLine("Unhandled Event: {0}, Param 1: {1}, Param 2: {2}", eEvent.ToString(), nParam1, nParam2);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        #region Get Mac Address

        /// <summary>
        /// Asks the device at IPAddress for its Ethernet Link physical address and sends no request
        /// data. This method does not call ResetData, so any nonzero dataSize left from an earlier
        /// reply stays in place until it is cleared.
        /// </summary>
        public void SendUCMMEthernetLinkGetMacAddressReq()
        {

            EtIPAdapter.EtIPObjectRequest ObjectRequest = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();

            ObjectRequest.networkPath = IPAddress;
            ObjectRequest.bService = SERVICE_GET_ATTRIBUTE;
            ObjectRequest.iClass = OBJ_ETHERNET_LINK;
            ObjectRequest.iInstance = DEFAULT_INSTANCE;
            ObjectRequest.iAttribute = ATTRIBUTE_PHYSICAL_ADDRESS;
            ObjectRequest.iMember = NM_INVALID_MEMBER;
            ObjectRequest.iDataSize = 0;

            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref ObjectRequest);

            // gRequest is an int and the bound a uint, so both are compared as long values; a
            // negative result therefore also counts as an error.
            if (gRequest < NM_REQUEST_ERROR_RANGE)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }

        #endregion

        #region TCP/IP Interface Object
        /// <summary>
        /// Reads the configuration-control attribute. This reply is the data that
        /// SendUCMMTCPIPSetConfigurationControlReq patches and sends back.
        /// </summary>
        public void SendUCMMTCPIPGetConfigurationControlReq()
        {
            EtIPAdapter.EtIPObjectRequest ObjectRequest = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();

            ObjectRequest.networkPath = IPAddress;
            ObjectRequest.bService = SERVICE_GET_ATTRIBUTE;
            ObjectRequest.iClass = OBJ_TCP_IP_INTERFACE;
            ObjectRequest.iInstance = DEFAULT_INSTANCE;
            ObjectRequest.iAttribute = ATTRIBUTE_CONF_CONTROL;
            ObjectRequest.iMember = NM_INVALID_MEMBER;
            ObjectRequest.iDataSize = 0;

            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref ObjectRequest);

            if (gRequest < NM_REQUEST_ERROR_RANGE)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }

        /// <summary>
        /// Precondition: data and dataSize must still hold the reply from
        /// SendUCMMTCPIPGetConfigurationControlReq. Only byte 0 is replaced by the mode
        /// (MODE_STATIC_IP, MODE_BOOTP or MODE_DHCP), and the remaining bytes are sent back as
        /// read. With dataSize at zero, no data is sent. The buffer is cleared before the send, so a
        /// reply cannot arrive before the reset.
        /// </summary>
        public bool SendUCMMTCPIPSetConfigurationControlReq(byte tcpIpConfMod)
        {
            bool returnValue = true;
                    
            EtIPAdapter.EtIPObjectRequest ObjectRequest = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();

            ObjectRequest.networkPath = IPAddress;
            ObjectRequest.bService = SERVICE_SET_ATTRIBUTE;
            ObjectRequest.iClass = OBJ_TCP_IP_INTERFACE;
            ObjectRequest.iInstance = DEFAULT_INSTANCE;
            ObjectRequest.iAttribute = ATTRIBUTE_CONF_CONTROL;

            data[0] = tcpIpConfMod;

            // Only the first dataSize bytes are copied, and the request's size field is set to the
            // same count below, so the sent length always matches the reply that was read.
            for (int i = 0; i < dataSize; i++)
            {
                ObjectRequest.requestData[i] = data[i];
            }

            ObjectRequest.iMember = NM_INVALID_MEMBER;
            ObjectRequest.iDataSize = dataSize;
            // After this reset dataSize stays zero while the request is in flight, so the next
            // nonzero value belongs to this Set's reply.
            ResetData();

            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref ObjectRequest);

            if (gRequest < NM_REQUEST_ERROR_RANGE)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
                returnValue = false;
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
            // True only means the adapter accepted the request. The device's own answer arrives
            // later through LogEvent.
            return returnValue;
        }

        /// <summary>
        /// Reads the TCP/IP interface attribute. Its reply supplies the bytes that
        /// SendUCMMTCPIPSetInterfaceReq sends back around the new addresses.
        /// </summary>
        public void SendUCMMTCPIPGetInterfaceReq()
        {
            EtIPAdapter.EtIPObjectRequest ObjectRequest = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();

            ObjectRequest.networkPath = IPAddress;
            ObjectRequest.bService = SERVICE_GET_ATTRIBUTE;
            ObjectRequest.iClass = OBJ_TCP_IP_INTERFACE;
            ObjectRequest.iInstance = DEFAULT_INSTANCE;
            ObjectRequest.iAttribute = ATTRIBUTE_TCP_IP_INTERFACE;
            ObjectRequest.iMember = NM_INVALID_MEMBER;
            ObjectRequest.iDataSize = 0;

            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref ObjectRequest);

            if (gRequest < NM_REQUEST_ERROR_RANGE)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }

        /// <summary>
        /// Relies on the preceding Get. Bytes 0-11 are overwritten with the new addresses, and the
        /// rest of the dataSize bytes are sent back unchanged. The buffer is cleared before the send.
        /// </summary>
        public bool SendUCMMTCPIPSetInterfaceReq(string ipAddressToSet, string subnetMaskToSet, string gatewayToSet)
        {
            bool returnValue = true;
           
            EtIPAdapter.EtIPObjectRequest ObjectRequest = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();

            ObjectRequest.networkPath = IPAddress;
            ObjectRequest.bService = SERVICE_SET_ATTRIBUTE;
            ObjectRequest.iClass = OBJ_TCP_IP_INTERFACE;
            ObjectRequest.iInstance = DEFAULT_INSTANCE;
            ObjectRequest.iAttribute = ATTRIBUTE_TCP_IP_INTERFACE;

            // Each non-null array is indexed 0 to 3 and written into data in reverse. For example,
            // an IP array {a,b,c,d} fills data[0..3] with d,c,b,a; the mask goes to 4 to 7 and the
            // gateway to 8 to 11.
            byte[] arrIpAddress = CommonUtils.SplitNetAddress(ipAddressToSet);
            byte[] arrSubnetMask = CommonUtils.SplitNetAddress(subnetMaskToSet);
            byte[] arrGateway = CommonUtils.SplitNetAddress(gatewayToSet);

            // An address that cannot be split leaves the request unsent, and the method returns
            // false.
            if (arrIpAddress != null)
            {
                data[POS_IP_ADDRESS_OCTET_3] = arrIpAddress[POS_ARR_OCTET_3];
                data[POS_IP_ADDRESS_OCTET_2] = arrIpAddress[POS_ARR_OCTET_2];
                data[POS_IP_ADDRESS_OCTET_1] = arrIpAddress[POS_ARR_OCTET_1];
                data[POS_IP_ADDRESS_OCTET_0] = arrIpAddress[POS_ARR_OCTET_0];
            }
            else returnValue = false;

            if (arrSubnetMask != null)
            {
                data[POS_SUBNET_OCTET_3] = arrSubnetMask[POS_ARR_OCTET_3];
                data[POS_SUBNET_OCTET_2] = arrSubnetMask[POS_ARR_OCTET_2];
                data[POS_SUBNET_OCTET_1] = arrSubnetMask[POS_ARR_OCTET_1];
                data[POS_SUBNET_OCTET_0] = arrSubnetMask[POS_ARR_OCTET_0];
            }
            else returnValue = false;

            if (arrGateway != null)
            {
                data[POS_GATEWAY_OCTET_3] = arrGateway[POS_ARR_OCTET_3];
                data[POS_GATEWAY_OCTET_2] = arrGateway[POS_ARR_OCTET_2];
                data[POS_GATEWAY_OCTET_1] = arrGateway[POS_ARR_OCTET_1];
                data[POS_GATEWAY_OCTET_0] = arrGateway[POS_ARR_OCTET_0];
            }
            else returnValue = false;

            // When this returns early, the octets of any field that did split are already in data,
            // although nothing is sent.
            if (!returnValue)
            {
                return returnValue;
            }

            // The loop is bounded by dataSize from the earlier Get, which LogEvent caps at 100, so
            // it stays within the buffer.
            for (int i = 0; i < dataSize; i++)
            {
                ObjectRequest.requestData[i] = data[i];
            }

            ObjectRequest.iMember = NM_INVALID_MEMBER;
            ObjectRequest.iDataSize = dataSize;
            ResetData();

            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref ObjectRequest);

            if (gRequest < NM_REQUEST_ERROR_RANGE)
            {
                returnValue = false;
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
            return returnValue;
        }
        #endregion

        /// <summary>
        /// Zeroes all 100 bytes and sets dataSize to 0. The array itself is kept, so existing
        /// references to data stay valid.
        /// </summary>
        public void ResetData()
        {
            for (int i = 0; i < MAX_DATA_BYTES; i++)
            {
                data[i] = 0;   
            }

            dataSize = 0;
        }
       
        /// <summary>
        /// Callers poll this after a send. Nonzero means that a reply, or one of LogEvent's
        /// one-byte markers, is now in data.
        /// </summary>
        public UInt16 GetDataSize()
        {
            return dataSize;
        }

        /// <summary>
        /// Returns byte 0, which is 0x88 after an error reply and 0x77 after an empty successful
        /// one.
        /// </summary>
        public byte GetRespDataByte()
        {
            byte returnValue = data[0];

            return returnValue;
        }

        /// <summary>
        /// Rebuilds the adapter's host claims: every claim is dropped, the adapter is stopped and
        /// started again, and then the same choice as in the constructor is applied. The LogEvent
        /// callback is not registered again here.
        /// </summary>
        public void ReclaimHosts(string AdapterIpStringForm)
        {
            // Claims are released before the stop so the restarted adapter begins with none before
            // claiming again.
            EtIPAdapter.EtIPAdapter.UnclaimAllHostIPAddress();
            EtIPAdapter.EtIPAdapter.AdapterStop();   // Stop Adapter.
            EtIPAdapter.EtIPAdapter.AdapterStart();  // Start Adapter.

            //check if we have a valid ip address scanning the adapter
            if (!String.IsNullOrWhiteSpace(AdapterIpStringForm))
            {
                UInt32 value = (UInt32)BitConverter.ToInt32(System.Net.IPAddress.Parse(AdapterIpStringForm).GetAddressBytes(), 0);
                EtIPAdapter.EtIPAdapter.ClaimHostIPAddress(value, 0);
            }
            else
            {
                EtIPAdapter.EtIPAdapter.ClaimAllHostIPAddress();
            }
        }
    }
}

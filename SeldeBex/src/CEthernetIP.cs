using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;


using EtIPAdapter;

namespace SeldeBex
{
    /// <summary>
    /// Sends unconnected explicit requests to the device at IPAddress through the EtIP adapter. The
    /// response buffer is static, so every instance and the adapter callback share data and
    /// dataSize. Only one request should be outstanding at a time.
    /// </summary>
    class CEthernetIP
    {
        public const byte SERVICE_GET_ATTRIBUTE = 0x0e;
        public const byte SERVICE_SET_ATTRIBUTE = 0x10;

        // Defines for Ethernet/IP 0xF5 - TCP/IP
        public const uint DEFAULT_INSTANCE = 0x01;
        public const uint OBJ_TCP_IP_INTERFACE = 0xF5;
        public const uint ATTRIBUTE_CONF_CONTROL = 3;
        public const uint CONF_CONTROL_RESPONSE_BYTES = 4;
        public const uint SET_PACKETS_RESPONSE_BYTES = 1;
        public const uint ATTRIBUTE_TCP_IP_INTERFACE = 5;
        public const uint TCP_IP_INTERFACE_RESPONSE_MIN_BYTES = 20;
        public const uint OBJ_ETHERNET_LINK = 0xF6;
        public const uint ATTRIBUTE_PHYSICAL_ADDRESS = 3;
        public const uint PHYSICAL_ADDRESS_RESPONSE_MIN_BYTES = 6;

        // EtIP config mode
        public const byte MODE_STATIC_IP = 0;
        public const byte MODE_BOOTP = 1;
        public const byte MODE_DHCP = 2;
        /// <summary>
        /// Size of the shared buffer. LogEvent cuts longer responses to this length.
        /// </summary>
        public const int MAX_DATA_BYTES = 100;

        // Defines for handling buffers for IP addresses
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

        public const int POS_ARR_OCTET_0 = 0;
        public const int POS_ARR_OCTET_1 = 1;
        public const int POS_ARR_OCTET_2 = 2;
        public const int POS_ARR_OCTET_3 = 3;

        // Defines for handling buffers for MAC addresses
        public const int POS_MACADDR_OCTET_0 = 0;
        public const int POS_MACADDR_OCTET_1 = 1;
        public const int POS_MACADDR_OCTET_2 = 2;
        public const int POS_MACADDR_OCTET_3 = 3;
        public const int POS_MACADDR_OCTET_4 = 4;
        public const int POS_MACADDR_OCTET_5 = 5;

        public const int MAX_NUM_EIP_DEVICES = 255;

		public string IPAddress { get; set; }

        /// <summary>
        /// Static and written by LogEvent. ResetData sets it to 0, and every stored response sets
        /// it to at least 1.
        /// </summary>
        public static ushort dataSize { get; set; }

        public static byte[] data { get; set; }
		
        public CEthernetIP(string AdapterIpStringForm)
        {
            // Set initial value of data received to ZERO
            IPAddress = "";
            dataSize = 0;
            // The field is static, so each construction replaces the buffer for all instances.
            data = new byte[CEthernetIP.MAX_DATA_BYTES];
            
            // Start the EtIP adapter
            EtIPAdapter.EtIPAdapter.RegisterEventCallBack(AppNotify);
            EtIPAdapter.EtIPAdapter.AdapterStart();

            if(!String.IsNullOrWhiteSpace(AdapterIpStringForm))
            {
                EtIPAdapter.EtIPAdapter.ClaimHostIPAddress(BitConverter.ToUInt32(System.Net.IPAddress.Parse(AdapterIpStringForm).GetAddressBytes(), 0),0);
            }
            else
            {
                EtIPAdapter.EtIPAdapter.ClaimAllHostIPAddress();    // Claim the host IP address
            }

        }

        /// <summary>
        /// Held in a static field so the delegate stays reachable for as long as the adapter may
        /// still call it.
        /// </summary>
        private static EtIPAdapter.EtIPAdapter.LogEventCallbackType AppNotify = new EtIPAdapter.EtIPAdapter.LogEventCallbackType(LogEvent);


        /// <summary>
        /// Adapter callback. For a received response it copies the payload into the shared buffer.
        /// Every exception is caught and written to the console, so none propagates back into the
        /// adapter.
        /// </summary>
        public static void LogEvent(int nEvent, int nParam1, int nParam2)
        {
            try
            {
                EtIPAdapter.LogEventType eve = (EtIPAdapter.LogEventType)nEvent;
                switch (eve)
                {
                    case EtIPAdapter.LogEventType.NM_REQUEST_FAILED_INVALID_NETWORK_PATH:
                        Console.WriteLine("Request {0} failed - invalid network path", nParam1);
                        break;
                    case EtIPAdapter.LogEventType.NM_REQUEST_TIMED_OUT:
                        Console.WriteLine("Request {0} failed - timed out waiting for response", nParam1);
                        break;
                    case EtIPAdapter.LogEventType.NM_REQUEST_RESPONSE_RECEIVED:
                        Console.WriteLine("Request {0} successful response (NM_REQUEST_RESPONSE_RECEIVED) received", nParam1);
                        EtIPAdapter.EtIPObjectResponse clDataResp = EtIPAdapter.EtIPAdapter.CreateEtIPObjectResponse();
                        EtIPAdapter.EtIPAdapter.GetUnconnectedResponse(nParam1, ref clDataResp);
                        // With a non-zero general status the payload is dropped, and the buffer
                        // holds only the one-byte error marker.
                        if (clDataResp.bGeneralStatus != 0)
                        {

                            Console.WriteLine("Error response for request {0}: {1}", nParam1, clDataResp.errorDescription);
                            data[0] = CommonUtils.ETH_IP_RESP_PACK_ERROR;     // Marker for an error response
                            dataSize = 0x1;
                        }
                        else
                        {
                            // Callers poll dataSize from their own thread, so it is set only
                            // once the bytes are in place.
                            ushort size = clDataResp.iDataSize;

                            // Clamped so the copy cannot run past the 100-byte buffer. Extra bytes
                            // are dropped.
                            if (size > CEthernetIP.MAX_DATA_BYTES)
                            {
                                size = CEthernetIP.MAX_DATA_BYTES;
                            }

                            for (int index = 0; index < size; index++)
                            {
                                data[index] = clDataResp.responseData[index];
                            }

                            // A successful reply with no payload still leaves dataSize at 1,
                            // holding 0x77. A size of 0 therefore means no response has been
                            // stored since the last reset or construction.
                            if (size == 0)
                            {
                                data[0] = CommonUtils.ETH_IP_RESP_PACK_OK;
                                size = 0x1;
                            }
                            dataSize = size;
                        }
                        break;
                    default:
                        Console.WriteLine("Unhandled Event: {0}, Param 1: {1}, Param 2: {2}", eve.ToString(), nParam1, nParam2);
                        break;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Shared by all instances. SendUnconnectedRequest results below 256 are treated as error
        /// codes, and larger ones as request IDs.
        /// </summary>
        private static int gRequest = 0;

        // *******************************************************************************************************
        // **************************************** REQUEST SEQUENCE SECTION *************************************
        // *******************************************************************************************************
        public void SendUCMMEthernetLinkGetMacAddressReq()
        {
            // Populate request
            EtIPAdapter.EtIPObjectRequest outReq = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();      // Create a new request object
            outReq.networkPath = IPAddress;                                                                // The IP address of the device in question
            outReq.bService = CEthernetIP.SERVICE_GET_ATTRIBUTE;                                           // Get Service
            outReq.iClass = CEthernetIP.OBJ_ETHERNET_LINK;                                                 // Class 0xF6 - Ethernet Link
            outReq.iInstance = CEthernetIP.DEFAULT_INSTANCE;                                               // Default Instance = 0x01
            outReq.iAttribute = CEthernetIP.ATTRIBUTE_PHYSICAL_ADDRESS;                                    // MAC address, id 0x03
            outReq.iMember = UInt32.MaxValue;                                                               // N/A
            outReq.iDataSize = 0x00;                                                                        // No Data

            // Send request
            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref outReq);                         // Sending Request
            if (gRequest < 256)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }


        public void SendUCMMTCPIPGetConfigurationControlReq()
        {
            // Populate request
            EtIPAdapter.EtIPObjectRequest outReq = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();      // Create a new request object
            outReq.networkPath = IPAddress;                                                                // The IP address of the device in question
            outReq.bService = CEthernetIP.SERVICE_GET_ATTRIBUTE;                                           // Get Service
            outReq.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;                                              // Class 0xF5 - TCP/IP
            outReq.iInstance = CEthernetIP.DEFAULT_INSTANCE;                                               // Default Instance = 0x01
            outReq.iAttribute = CEthernetIP.ATTRIBUTE_CONF_CONTROL;                                        // Config Control, id 0x03
            outReq.iMember = UInt32.MaxValue;                                                               // N/A
            outReq.iDataSize = 0x00;                                                                        // No Data

            // Send request
            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref outReq);                         // Sending Request
            if (gRequest < 256)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }

        /// <summary>
        /// Only data[0] is replaced. The payload is the first dataSize bytes of the shared buffer,
        /// so its length comes from the last stored response, normally the get of this same
        /// attribute. With dataSize 0 the request carries no data. The buffer is cleared before the
        /// send, so a reply cannot arrive before the reset. Returns false only when the send fails.
        /// </summary>
        public bool SendUCMMTCPIPSetConfigurationControlReq(byte tcpIpConfMod)
        {
            bool retVal = true;
            
            // Populate request
            EtIPAdapter.EtIPObjectRequest outReq = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();      // Create a new request object
            outReq.networkPath = IPAddress;                                                                // The IP address of the device in question
            outReq.bService = CEthernetIP.SERVICE_SET_ATTRIBUTE;                                           // Set Service
            outReq.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;                                              // Class 0xF5 - TCP/IP
            outReq.iInstance = CEthernetIP.DEFAULT_INSTANCE;                                               // Default Instance = 0x01
            outReq.iAttribute = CEthernetIP.ATTRIBUTE_CONF_CONTROL;                                        // Config Control, id 0x03
            //Set data to be sent
            data[0] = tcpIpConfMod;

            for (int index = 0; index < dataSize; index++)
            {
                outReq.requestData[index] = data[index];
            }

            outReq.iMember = UInt32.MaxValue;                                                               // N/A
            outReq.iDataSize = dataSize;                                                                    // Data size
            ResetData();

            // Send request
            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref outReq);                         // Sending Request
            if (gRequest < 256)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
                retVal = false;
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }

            return retVal;
        }


        public void SendUCMMTCPIPGetInterfaceReq()
        {
            // Populate request
            EtIPAdapter.EtIPObjectRequest outReq = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();      // Create a new request object
            outReq.networkPath = IPAddress;                                                                // The IP address of the device in question
            outReq.bService = CEthernetIP.SERVICE_GET_ATTRIBUTE;                                           // Get Service
            outReq.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;                                              // Class 0xF5 - TCP/IP
            outReq.iInstance = CEthernetIP.DEFAULT_INSTANCE;                                               // Default Instance = 0x01
            outReq.iAttribute = CEthernetIP.ATTRIBUTE_TCP_IP_INTERFACE;                                    // TCP/IP Interface, id 0x05
            outReq.iMember = UInt32.MaxValue;                                                              // N/A
            outReq.iDataSize = 0x00;                                                                        // No Data

            // Send request
            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref outReq);                         // Sending Request
            if (gRequest < 256)
            {
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }
        }


        /// <summary>
        /// Writes address, mask and gateway into the last interface configuration read and sends it
        /// back. Bytes after 11 go out exactly as they were read, so the response to
        /// SendUCMMTCPIPGetInterfaceReq must be in the buffer first, and is cleared before the send.
        /// Returns false, sending nothing, if any string does not split, or if the send fails.
        /// </summary>
        public bool SendUCMMTCPIPSetInterfaceReq(string ipAddressToSet, 
                                                 string subnetMaskToSet, 
                                                 string gatewayToSet)
        {
            bool retVal = true;

            // Populate request
            EtIPAdapter.EtIPObjectRequest outReq = EtIPAdapter.EtIPAdapter.CreateEtIPObjectRequest();      // Create a new request object
            outReq.networkPath = IPAddress;                                                                // The IP address of the device in question
            outReq.bService = CEthernetIP.SERVICE_SET_ATTRIBUTE;                                           // Set Service
            outReq.iClass = CEthernetIP.OBJ_TCP_IP_INTERFACE;                                              // Class 0xF5 - TCP/IP
            outReq.iInstance = CEthernetIP.DEFAULT_INSTANCE;                                               // Default Instance = 0x01
            outReq.iAttribute = CEthernetIP.ATTRIBUTE_TCP_IP_INTERFACE;                                    // TCP/IP Interface, id 0x05
            //Set data to be sent

            // Populate byte array with ipAddress, subnetMask, gateway
            byte[] ipAddressToByte = CommonUtils.SplitNetAddress(ipAddressToSet);
            byte[] subnetMaskToByte = CommonUtils.SplitNetAddress(subnetMaskToSet);
            byte[] gatewayToByte = CommonUtils.SplitNetAddress(gatewayToSet);


            // Each address is laid out reversed: octet 0 of the split array goes to byte 3.
            // Example: {192,168,1,10} becomes data[0..3] = {10,1,168,192}. The mask uses bytes 4-7
            // and the gateway bytes 8-11 in the same way.
            if (ipAddressToByte != null)
            {
                data[CEthernetIP.POS_IP_ADDRESS_OCTET_0] = ipAddressToByte[CEthernetIP.POS_ARR_OCTET_0]; //ip address position 0
                data[CEthernetIP.POS_IP_ADDRESS_OCTET_1] = ipAddressToByte[CEthernetIP.POS_ARR_OCTET_1]; //ip address position 1
                data[CEthernetIP.POS_IP_ADDRESS_OCTET_2] = ipAddressToByte[CEthernetIP.POS_ARR_OCTET_2]; //ip address position 2
                data[CEthernetIP.POS_IP_ADDRESS_OCTET_3] = ipAddressToByte[CEthernetIP.POS_ARR_OCTET_3]; //ip address position 3
            }
            else
            {
                retVal = false;
            }

            if (subnetMaskToByte != null)
            {
                data[CEthernetIP.POS_SUBNET_OCTET_0] = subnetMaskToByte[CEthernetIP.POS_ARR_OCTET_0]; //subnet position 0
                data[CEthernetIP.POS_SUBNET_OCTET_1] = subnetMaskToByte[CEthernetIP.POS_ARR_OCTET_1]; //subnet position 1
                data[CEthernetIP.POS_SUBNET_OCTET_2] = subnetMaskToByte[CEthernetIP.POS_ARR_OCTET_2]; //subnet position 2
                data[CEthernetIP.POS_SUBNET_OCTET_3] = subnetMaskToByte[CEthernetIP.POS_ARR_OCTET_3]; //subnet position 3
            }
            else
            {
                retVal = false;
            }

            if (gatewayToByte != null)
            {
                data[CEthernetIP.POS_GATEWAY_OCTET_0] = gatewayToByte[CEthernetIP.POS_ARR_OCTET_0]; //gateway position 0
                data[CEthernetIP.POS_GATEWAY_OCTET_1] = gatewayToByte[CEthernetIP.POS_ARR_OCTET_1]; //gateway position 1
                data[CEthernetIP.POS_GATEWAY_OCTET_2] = gatewayToByte[CEthernetIP.POS_ARR_OCTET_2]; //gateway position 2
                data[CEthernetIP.POS_GATEWAY_OCTET_3] = gatewayToByte[CEthernetIP.POS_ARR_OCTET_3];     //gateway position 3
            }
            else
            {
                retVal = false;
            }

            if (!retVal)
            {
                return retVal;
            }

            // The payload length is whatever the last response left in dataSize, not a fixed 12
            // bytes.
            for (int index = 0; index < dataSize; index++)
            {
                outReq.requestData[index] = data[index];
            }

            outReq.iMember = UInt32.MaxValue;                                                               // N/A
            outReq.iDataSize = dataSize;                                                                    // Data size
            ResetData();

            // Send request
            gRequest = EtIPAdapter.EtIPAdapter.SendUnconnectedRequest(ref outReq);                         // Sending Request
            if (gRequest < 256)
            {
                retVal = false;
                Console.WriteLine("SendUnconnectedRequest error - {0}", gRequest);
            }
            else
            {
                Console.WriteLine("SendUnconnectedRequest ID = {0}", gRequest);
            }

            return retVal;
        }



        /// <summary>
        /// Afterwards dataSize stays 0 until LogEvent stores a response, which marks the arrival of
        /// the reply.
        /// </summary>
        public void ResetData()
        {
            for (int index = 0; index < MAX_DATA_BYTES; index++)
                data[index] = 0x00;
            dataSize = 0;
        }

        public UInt16 GetDataSize()
        {
            return dataSize;
        }

        /// <summary>
        /// First byte of the buffer. It is 0x88 after an error response and 0x77 after an empty
        /// successful one.
        /// </summary>
        public byte GetRespDataByte()
        {
            return data[0];
        }

        /// <summary>
        /// Host addresses are released before the adapter stops and claimed again only after it
        /// restarts, the same way the constructor claims them. The shared buffer is left as it is.
        /// </summary>
        public void ReclaimHosts(string AdapterIpStringForm)
        {
            EtIPAdapter.EtIPAdapter.UnclaimAllHostIPAddress();
            EtIPAdapter.EtIPAdapter.AdapterStop();
            EtIPAdapter.EtIPAdapter.AdapterStart();
            if (!String.IsNullOrWhiteSpace(AdapterIpStringForm))
            {
                EtIPAdapter.EtIPAdapter.ClaimHostIPAddress(BitConverter.ToUInt32(System.Net.IPAddress.Parse(AdapterIpStringForm).GetAddressBytes(), 0),0);
            }
            else
            {
                EtIPAdapter.EtIPAdapter.ClaimAllHostIPAddress();    // Claim the host IP address
            }
        }
    }
}

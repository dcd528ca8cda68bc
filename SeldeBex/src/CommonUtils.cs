using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;

namespace SeldeBex
{
    class CommonUtils
    {
        #region constants_definition
        public enum Status
        {
            NETIDENT_SCAN,
            SETTING_KO,
            STATIC_IP_OK
        }

        /// <summary>
        /// Used by SplitNetAddress; GetProvisionalIPBase splits on a literal '.', so both must
        /// change together.
        /// </summary>
        public const char ADDRESS_PARTS_SEPARATOR = '.';    // eg: 192.168.1.1
        public const char MACADDRESS_BYTES_SEPARATOR = '-'; // eg: 00-04-25-AA-B2-01

        public const string DEFAULT_ZERO_ADDRESS = "0.0.0.0";
        public const string DEFAULT_MAC_MASK = "";
        public const string DEFAULT_SUBNET_MASK = "255.255.255.0";
        public const string DEFAULT_GATEWAY = "0.0.0.0";

        /// <summary>
        /// Ping.Send blocks the calling thread for up to this long when nothing answers, and
        /// CheckIPAlive is called from the dialog's UI thread.
        /// </summary>
        public const int PING_TIMEOUT = 1000;  // msec; ping waiting time

        public const string LOGGER_NAME = "LogEIPConfigurationTool";
        public const string DEFAULT_MAIN_WINDOW_TITLE = "EIP Configuration Tool *** ";
        public const int MAX_PROC_INSTANCES_ALLOWED = 1;    // maximum number of application instances allowed to run

        public const string CONFIGURATION_FOLDER = "\\EIPCT\\config\\";
        public const string SERIALIZATION_FOLDER = "\\EIPCT\\serialization\\";
        public const string CONFIGURATION_FILE = "EIPCTConfig.xml";     // name of application configuration file (on application user roaming folder)

        // default value for NetIdent broadcast scan lifetime
        public const ushort DEFAULT_SCAN_SECS_TIMEOUT = 10;         // default timeout in secs
        public const ushort MAX_SCAN_SECS_TIMEOUT = 65;             // maximum timeout in secs

        /// <summary>
        /// Together with ETHERNET_IP_MAX_READ_ATTEMPTS, 20 attempts 1000 ms apart span roughly 20 s
        /// of waiting.
        /// </summary>
        public const int ETHERNET_IP_SLEEP_MSEC = 1000;         // msec elapsed between Eth/IP read attempts
        public const int ETHERNET_IP_MAX_READ_ATTEMPTS = 20;    // maximum Eth/IP read attempts

        public const byte ETH_IP_RESP_PACK_OK = 0x77;       // good values count result
        public const byte ETH_IP_RESP_PACK_ERROR = 0x88;    // bad values count result

        public const int NETIDENT_MASTER_PORT = 25384;
        public const int NETIDENT_SLAVE_PORT = 25383;

        // default value for NetIdent Set Address server time-out
        public const ushort DEFAULT_NETIDENT_SETADDR_SECS_TIMEOUT = 10; // sec

        // NetIdent packet fields definitions
        public const string NETIDENT_MAGIC_COOKIE = "HINI"; // 48 49 4e 49
        /// <summary>
        /// 118 bytes is 0x76, so offsets run from 0x00 to 0x75.
        /// </summary>
        public const int NETIDENT_PACKET_LENGTH = 118;      // 0x00 to 0x75
        public const int NETIDENT_VERSION_NUMBER = 1000;    // v1.0 (0x3e8)

        // NetIdent packet transaction id definitions
        public const int NETIDENT_IDENTIFY_TRANSACTION_ID = 41;
        public const int NETIDENT_SET_ADDR_TRANSACTION_ID = 42;

        // NetIdent packet available flags
        public const int NETIDENT_SET_ADDR_FLAGS = 126; // 126, hex-7e;  set MAC + IP:
                                                        //  2 (0000 0010): NID_FLAG_DEVICE_TYPE
                                                        //  4 (0000 0100): NID_FLAG_SERIAL_NUMBER
                                                        //  8 (0000 1000): NID_FLAG_ETHERNET_ADDRESS
                                                        // 16 (0001 0000): NID_FLAG_IP_ADDRESS       => SetAddress
                                                        // 32 (0010 0000): NID_FLAG_MASTER_PORT_NUMBER
                                                        // 64 (0100 0000): NID_FLAG_MASTER_IP_ADDRESS

        public const uint NID_FLAG_DEVICE_NAME = 1;                     // device name based on product code or client following high setting
        /// <summary>
        /// Flags are distinct bits and combine by OR; NETIDENT_SET_ADDR_FLAGS is 2|4|8|16|32|64 =
        /// 126 and must follow these values.
        /// </summary>
        public const uint NID_FLAG_DEVICE_TYPE = 2;                     // master or slave
        public const uint NID_FLAG_SERIAL_NUMBER = 4;                   // serial group number
        public const uint NID_FLAG_ETHERNET_ADDRESS = 8;                // MAC address
        public const uint NID_FLAG_IP_ADDRESS = 16;                     // IP address
        public const uint NID_FLAG_MASTER_PORT_NUMBER = 32;             // Eth/IP master port number, default is 44818
        public const uint NID_FLAG_MASTER_IP_ADDRESS = 64;              // Eth/IP master address
        public const uint NID_FLAG_ERROR_CODE = 128;                    // defined by EtherNet/IP spec * not used *
        /// <summary>
        /// 8192 is 0x2000 (bit 13); the next two are 0x4000 and 0x8000.
        /// </summary>
        public const uint NID_FLAG_SUBNET_MASK = 8192;
        public const uint NID_FLAG_ADDRESS_SWITCH_HEX_FORMAT = 16384;   // DIP switch not disabled and readable as hexdecimal number-based
        public const uint NID_FLAG_ADDRESS_SWITCH = 32768;              // DIP switch not disabled
        #endregion constants_definition

        /// <summary>
        /// PING utility to check if an IP address is alive
        /// </summary>
        /// <param name="IpAddr"> string comprising dots separated address fields in decimal format</param>
        /// <returns>bool about the existence of a client on the given IP</returns>
        public static bool CheckIPAlive(string IpAddr)
        {
            // Pings the given address.
            Ping pingSender = new Ping();
            IPAddress address;
            PingReply reply;

            // de-reference cursor setting because current one may be later set as "Wait"
            Cursor prevmousecursor = Mouse.OverrideCursor;

            // The override in force before the call is restored in finally, even when it was null,
            // so a cursor set by the caller is not lost.
            try
            {
                // show hour glass
                CommonUtils.ChangeMouseCursor(Cursors.Wait);

                // Parse a ip string
                address = IPAddress.Parse(IpAddr);

                // do not change these parameters
                reply = pingSender.Send(address, PING_TIMEOUT);

                // Only Success counts as alive; TimedOut, unreachable and every other status
                // return false.
                if (reply.Status == IPStatus.Success)
                {
                    Console.WriteLine("Address: {0}", reply.Address.ToString());
                    Console.WriteLine("RoundTrip time: {0}", reply.RoundtripTime);
                    Console.WriteLine("Time to live: {0}", reply.Options.Ttl);
                    Console.WriteLine("Don't fragment: {0}", reply.Options.DontFragment);
                    Console.WriteLine("Buffer size: {0}", reply.Buffer.Length);
                    return true;
                }
                else
                {
                    Console.WriteLine(reply.Status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A malformed address from IPAddress.Parse or a ping failure lands here and
                // reports the address as not alive, so the dialog accepts it without a warning.
                Console.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                // Ping holds resources and is disposed on every exit path, including the early
                // returns.
                if (pingSender != null)
                    pingSender.Dispose();

                pingSender = null;
                address = null;
                reply = null;

                // restore mouse cursor
                CommonUtils.ChangeMouseCursor(prevmousecursor);
            }
        }

        #region common_conversion_methods

        /// <summary>
        /// Splits a network address string into its bytes
        /// </summary>
        /// <param name="netAddr">IP address or likes</param>
        /// <returns></returns>
        public static byte [] SplitNetAddress(string netAddr)
        {
            byte[] bNetAddr;
            // Split runs outside the try, so a null argument throws to the caller instead of
            // returning null.
            string[] AddrParts = netAddr.Split(ADDRESS_PARTS_SEPARATOR);

            try
            { 
                if (AddrParts.Length != 4)
                {
                    bNetAddr = null;
                }
                else
                {
                    bNetAddr = new byte[AddrParts.Length];
                    for (int index = 0; index < AddrParts.Length; index++)
                        bNetAddr[index] = Byte.Parse(AddrParts[index]);
                }
            }
            catch (Exception e)
            {
                bNetAddr = null;
                Console.WriteLine(e.ToString());
            }
            return bNetAddr;
        }
            
        /// <summary>
        /// Convert converts an IP address from uint to string
        /// </summary>
        /// <param name="uIPAddr"></param>
        /// <returns></returns>
        public static string GetIPAddrStringFromUint(uint uIPAddr)
        {
            return new System.Net.IPAddress(BitConverter.GetBytes(uIPAddr)).ToString();
        }

        /// <summary>
        /// Convert converts an IP address from string to uint 
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <returns></returns>
        public static uint GetIPAddrUintFromString(string strIPAddr)
        {
            return BitConverter.ToUInt32(System.Net.IPAddress.Parse(strIPAddr).GetAddressBytes(), 0);
        }


        /// <summary>
        /// Gets IP range base from given address
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <returns></returns>
        public static string GetProvisionalIPBase(string strIPAddr)
        {
            string baseaddr = "";

            // split the four fields of IP address
            string[] strIPAddrParts = strIPAddr.Split('.');
            if (strIPAddrParts.Length != 4)     // must be exactly 4
                baseaddr = "";
            else
            {
                baseaddr = strIPAddrParts[0] + "." + strIPAddrParts[1] + "." + strIPAddrParts[2] + ".";
            }

            return baseaddr;
        }
        #endregion common_conversion_methods

        #region mouse_pointer_methods

        /// <summary>
        /// De-reference mouse cursor from waiting status
        /// </summary>
        /// <param name="cursorToSet"></param>
        public static void ChangeMouseCursor(Cursor cursorToSet)
        {
            // Null removes the override and brings back the normal per-element cursors.
            Mouse.OverrideCursor = cursorToSet;
        }
        #endregion mouse_pointer_methods

    }
}

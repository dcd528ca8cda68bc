/*
 * Holds the user-adjustable defaults for subnet mask, gateway and scan timeout in seconds; the
 * constructor starts them empty and zero, and SetProperties replaces all three at once.
 */
using System;

namespace SeldeBex
{
    public class EIPCTConfig
    {
        public String DefaultSubnetMask { get; set; }

        public String DefaultGateway { get; set; }

        public ushort DefaultScanSecsTimeout { get; set; }

        public EIPCTConfig()
        {
            DefaultSubnetMask = "";
            DefaultGateway = "";
            DefaultScanSecsTimeout = 0;
        }

        public void SetProperties(string subnet, string gateway, ushort secsTimeout)
        {
            this.DefaultSubnetMask = subnet;
            this.DefaultGateway = gateway;
            this.DefaultScanSecsTimeout = secsTimeout;
        }
    }
}

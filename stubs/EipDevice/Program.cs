// Stand-in for netX devices on the network (NetIdent and EtherNet/IP), which can't be had here.
// dotnet run --project stubs/EipDevice -- 00-02-A2-00-00-01/127.0.0.11 00-02-A2-00-00-02/127.0.0.12
using System;
using System.Threading;

namespace EipDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: EipDevice MAC/IP [MAC/IP ...], e.g. 00-02-A2-00-00-01/127.0.0.11");
                return;
            }
            using (DeviceHost host = new DeviceHost(args))
            {
                foreach (Device device in host.Devices)
                    Console.WriteLine(device);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

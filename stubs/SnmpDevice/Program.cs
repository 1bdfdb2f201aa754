// SNMP device stand-in (a controller is a device and is not rebuilt): a console program that
// answers SNMPv1 Get and Set on UDP port 161 of a loopback address and prints each Set.
using System;
using System.IO;
using System.Net;

namespace SnmpDevice
{
    static class Program
    {
        /// <summary>
        /// Usage: SnmpDevice.exe [address] [values file]; the address defaults to 127.0.0.1 and
        /// the values to values.txt beside the program.
        /// </summary>
        static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            string values = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "values.txt");
            using (var agent = new Agent(address, values))
            {
                agent.SetReceived += (oid, value) => Console.WriteLine("Set {0} = {1}", oid, value);
                Console.WriteLine("SNMP device on {0}:{1}, {2} values; MIB: {3}. Enter ends it.", address, Agent.Port, agent.Values.Count,
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DEVICE-MIB.txt"));
                // Without a console (started in the background) it runs until it is ended.
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}

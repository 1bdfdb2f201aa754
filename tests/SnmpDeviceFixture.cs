/*
 * Shared setup for the SNMP tests. Every SET the agent receives is recorded as "oid=value" in
 * Sets, and every logged line goes into Log. Tests get connections from Validated or Started, then
 * poll SawSet or search Logged. Dispose unhooks the logger and disposes the agent.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SNMP;
using SnmpDevice;

namespace Tests
{
    /// <summary>
    /// Starts the SNMP device stand-in on a loopback address, and runs the code from the program's
    /// output folder, where its config paths resolve.
    /// </summary>
    public sealed class SnmpDeviceFixture : IDisposable
    {
        public const string Address = "127.0.0.57";
        /// <summary>
        /// Prefix added to the short OIDs the tests pass to SawSet. It ends in a dot, so
        /// "5.24470.0" appends directly.
        /// </summary>
        public const string Root = "1.3.6.1.4.1.28634.5.1227425556.";
        /// <summary>
        /// Four levels up from the test binary folder.
        /// </summary>
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Mib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DEVICE-MIB.txt");

        public Agent Device { get; }
        public ConcurrentQueue<string> Sets { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        public SnmpDeviceFixture()
        {
            string programFolder = Path.Combine(RepoRoot, "QualaDor.Windows", "bin", "Debug", "net48");
            // Creating the folder first keeps SetCurrentDirectory from throwing when the program
            // has not been built. The working directory is process-wide, so it holds for every
            // test.
            Directory.CreateDirectory(programFolder);
            Directory.SetCurrentDirectory(programFolder);
            Device = new Agent(IPAddress.Parse(Address), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "values.txt"));
            Device.SetReceived += (oid, value) => Sets.Enqueue(oid + "=" + value);
            // Dispose removes this same method group, which unhooks it because the delegates
            // compare equal on the same queue instance.
            Logger.Logging.Log.Written += Log.Enqueue;
        }

        public SNMPConnection Validated(string address, params string[] mibFiles)
        {
            var connection = new SNMPConnection(address, mibFiles.ToList()) { Name = "Generator" };
            // Each column is read through the indexer and the returned error text is discarded.
            foreach (string column in new[] { "StringIPAddress", "Name", "RootOID", "RootNodeName", "MIBFiles" })
                _ = connection[column];
            return connection;
        }

        public SNMPConnection Started()
        {
            var connection = Validated(Address, Mib);
            connection.Start();
            return connection;
        }

        public bool SawSet(string oid, string value)
        {
            // Polls up to 50 times at 100 ms, about five seconds, because a SET may be recorded
            // after the call that sent it has returned.
            for (int i = 0; i < 50; i++)
            {
                if (Sets.Contains(Root + oid + "=" + value)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public bool Logged(string text)
        {
            // Log is never emptied, so a match may come from any earlier test in the same run.
            return Log.Any(x => x.Contains(text));
        }

        public void Dispose()
        {
            Logger.Logging.Log.Written -= Log.Enqueue;
            Device.Dispose();
        }
    }
}

// SNMP device stand-in (a controller is a device and is not rebuilt): answers SNMPv1 Get and Set
// on UDP port 161 of one address, keeping one value per OID.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;

namespace SnmpDevice
{
    public sealed class Agent : IDisposable
    {
        public const int Port = 161;
        readonly UdpClient _udp;

        /// <summary>The value of each OID the device holds.</summary>
        public ConcurrentDictionary<string, ISnmpData> Values { get; } = new ConcurrentDictionary<string, ISnmpData>();

        /// <summary>Raised with the OID and the value of each Set the device takes.</summary>
        public event Action<string, ISnmpData> SetReceived;

        /// <summary>
        /// Seeds the values from lines "OID=value" (a whole number is an Integer32, other text an
        /// OctetString; '#' starts a comment) and listens on the address.
        /// </summary>
        public Agent(IPAddress address, string valuesFile)
        {
            foreach (string line in File.ReadAllLines(valuesFile).Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#")))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                int number;
                Values[pair[0].Trim()] = int.TryParse(pair[1], out number) ? (ISnmpData)new Integer32(number) : new OctetString(pair[1].Trim());
            }
            _udp = new UdpClient(new IPEndPoint(address, Port));
            new Thread(Serve) { IsBackground = true, Name = "SNMP device " + address }.Start();
        }

        void Serve()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] bytes;
                try { bytes = _udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                try
                {
                    byte[] reply = Answer(Message.Parse(bytes)).ToBytes();
                    _udp.Send(reply, reply.Length, from);
                }
                catch (Exception e) when (!(e is ObjectDisposedException))
                {
                    Console.WriteLine("Unreadable request from {0}: {1}", from, e.Message);
                }
            }
        }

        Message Answer(Message request)
        {
            var response = new Message { Version = request.Version, Community = request.Community, PduType = Message.GetResponse, RequestId = request.RequestId, Variables = new List<Variable>() };
            for (int i = 0; i < request.Variables.Count; i++)
            {
                Variable variable = request.Variables[i];
                string oid = variable.Id.ToString();
                ISnmpData value;
                if (!Values.TryGetValue(oid, out value))
                {
                    response.ErrorStatus = Message.NoSuchName;
                    response.ErrorIndex = i + 1;
                    response.Variables = request.Variables;
                    return response;
                }
                if (request.PduType == Message.SetRequest)
                {
                    value = Values[oid] = variable.Data;
                    SetReceived?.Invoke(oid, value);
                }
                response.Variables.Add(new Variable(variable.Id, value));
            }
            return response;
        }

        public void Dispose()
        {
            _udp.Close();
        }
    }
}

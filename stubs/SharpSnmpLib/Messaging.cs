// Replacement for Lextm.SharpSnmpLib (not served by the registries here): our own code, written
// from the project's calls. SNMPv1 Get and Set over UDP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    /// <summary>
    /// The agent answered with an error status.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message) { }
    }

    public static class Messenger
    {
        static int _requestId = Environment.TickCount & 0xFFFF;

        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Send(Message.GetRequest, version, endpoint, community, variables, timeout);
        }

        public static IList<Variable> Set(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Send(Message.SetRequest, version, endpoint, community, variables, timeout);
        }

        static IList<Variable> Send(byte pduType, VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            // The version is not checked here, so V3 goes out like the others; the library's
            // Messenger throws NotSupportedException for V3.
            var request = new Message { Version = (int)version, Community = community, PduType = pduType, RequestId = Interlocked.Increment(ref _requestId), Variables = variables };
            byte[] bytes = request.ToBytes();
            using (var udp = new UdpClient(endpoint.AddressFamily))
            {
                udp.Client.ReceiveTimeout = timeout;
                udp.Connect(endpoint);
                udp.Send(bytes, bytes.Length);
                while (true)
                {
                    byte[] reply;
                    try
                    {
                        IPEndPoint from = null;
                        reply = udp.Receive(ref from);
                    }
                    catch (SocketException e)
                    {
                        // Every socket error, a refused port too, becomes TimeoutException in this
                        // stub; the library converts only a timed-out receive.
                        throw new TimeoutException(string.Format("No answer from {0} within {1} ms ({2})", endpoint, timeout, e.SocketErrorCode));
                    }
                    Message response = Message.Parse(reply);
                    if (response.RequestId != request.RequestId || response.PduType != Message.GetResponse) continue;
                    if (response.ErrorStatus != 0)
                        throw new ErrorException(string.Format("Error status {0} at index {1} from {2}", response.ErrorStatus, response.ErrorIndex, endpoint));
                    return response.Variables;
                }
            }
        }
    }
}

// Replacement for Lextm.SharpSnmpLib (not served by the registries here): our own code. BER
// encoding and decoding of SNMPv1 messages, shared with the SNMP device stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    internal sealed class Message
    {
        internal const byte GetRequest = 0xA0, GetResponse = 0xA2, SetRequest = 0xA3;
        internal const int NoSuchName = 2;

        internal int Version;
        internal OctetString Community;
        internal byte PduType;
        internal int RequestId;
        internal int ErrorStatus;
        internal int ErrorIndex;
        internal IList<Variable> Variables;

        internal byte[] ToBytes()
        {
            var bindings = Variables.Select(v => Tlv(0x30, Concat(Encode(v.Id), Encode(v.Data))));
            var pdu = Tlv(PduType, Concat(Encode(new Integer32(RequestId)), Encode(new Integer32(ErrorStatus)),
                Encode(new Integer32(ErrorIndex)), Tlv(0x30, Concat(bindings.ToArray()))));
            return Tlv(0x30, Concat(Encode(new Integer32(Version)), Encode(Community), pdu));
        }

        internal static Message Parse(byte[] bytes)
        {
            byte tag;
            var message = Children(Read(bytes, out tag).Item2);
            var fields = Children(message[2].Item2);
            return new Message
            {
                Version = ((Integer32)Decode(message[0])).Value,
                Community = (OctetString)Decode(message[1]),
                PduType = message[2].Item1,
                RequestId = ((Integer32)Decode(fields[0])).Value,
                ErrorStatus = ((Integer32)Decode(fields[1])).Value,
                ErrorIndex = ((Integer32)Decode(fields[2])).Value,
                Variables = Children(fields[3].Item2).Select(b =>
                {
                    var pair = Children(b.Item2);
                    return new Variable((ObjectIdentifier)Decode(pair[0]), Decode(pair[1]));
                }).ToList()
            };
        }

        static byte[] Concat(params byte[][] parts) { return parts.SelectMany(x => x).ToArray(); }

        static byte[] Tlv(byte tag, byte[] content)
        {
            var length = new List<byte>();
            if (content.Length < 0x80) length.Add((byte)content.Length);
            else
            {
                for (int n = content.Length; n > 0; n >>= 8) length.Insert(0, (byte)n);
                length.Insert(0, (byte)(0x80 | length.Count));
            }
            return Concat(new[] { tag }, length.ToArray(), content);
        }

        // Two's complement, shortest form.
        static byte[] Number(long value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80))) bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        static byte[] Encode(ISnmpData data)
        {
            switch (data)
            {
                case Integer32 i: return Tlv(0x02, Number(i.Value));
                case Gauge32 g: return Tlv(0x42, Number(g.Value));
                case OctetString s: return Tlv(0x04, s.Bytes);
                case Null _: return Tlv(0x05, new byte[0]);
                case ObjectIdentifier o:
                    var body = new List<byte> { (byte)(o.Parts[0] * 40 + o.Parts[1]) };
                    foreach (uint part in o.Parts.Skip(2))
                    {
                        var group = new List<byte> { (byte)(part & 0x7F) };
                        for (uint n = part >> 7; n > 0; n >>= 7) group.Insert(0, (byte)(0x80 | (n & 0x7F)));
                        body.AddRange(group);
                    }
                    return Tlv(0x06, body.ToArray());
                default: throw new ArgumentException("Unsupported SNMP data " + data.GetType().Name);
            }
        }

        static ISnmpData Decode(Tuple<byte, byte[]> tlv) { return Decode(tlv.Item2, tlv.Item1); }

        static ISnmpData Decode(byte[] content, byte tag)
        {
            long number = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
            foreach (byte b in content) number = (number << 8) | b;
            switch (tag)
            {
                case 0x02: return new Integer32((int)number);
                // Counter32 (0x41) and TimeTicks (0x43) decode as Gauge32 here, whereas the
                // library has separate Counter32 and TimeTicks types.
                case 0x41: case 0x42: case 0x43: return new Gauge32(number);
                case 0x04: return new OctetString(content);
                case 0x05: return new Null();
                case 0x06:
                    var parts = new List<uint> { (uint)(content[0] / 40), (uint)(content[0] % 40) };
                    uint part = 0;
                    foreach (byte b in content.Skip(1))
                    {
                        part = (part << 7) | (uint)(b & 0x7F);
                        if (b < 0x80) { parts.Add(part); part = 0; }
                    }
                    return new ObjectIdentifier(parts.ToArray());
                // Any tag not listed, such as IpAddress or Counter64, throws here, whereas the
                // library decodes those types.
                default: throw new InvalidDataException(string.Format("Unsupported BER tag 0x{0:X2}", tag));
            }
        }

        static Tuple<byte, byte[]> Read(byte[] bytes, out byte tag)
        {
            int offset = 0;
            var content = Read(bytes, ref offset, out tag);
            return Tuple.Create(tag, content);
        }

        static byte[] Read(byte[] bytes, ref int offset, out byte tag)
        {
            tag = bytes[offset++];
            int length = bytes[offset++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | bytes[offset++];
            }
            if (offset + length > bytes.Length) throw new InvalidDataException("Truncated BER data");
            var content = new byte[length];
            Array.Copy(bytes, offset, content, 0, length);
            offset += length;
            return content;
        }

        static List<Tuple<byte, byte[]>> Children(byte[] content)
        {
            var children = new List<Tuple<byte, byte[]>>();
            for (int offset = 0; offset < content.Length;)
            {
                byte tag;
                var child = Read(content, ref offset, out tag);
                children.Add(Tuple.Create(tag, child));
            }
            return children;
        }
    }
}

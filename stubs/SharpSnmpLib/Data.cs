// Replacement for Lextm.SharpSnmpLib (not served by the registries here): our own code, written
// from the project's calls. The SNMP data types that the project uses, with their BER encoding.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Only V1 exists in this stub; the library's VersionCode also defines V2 and V3.
    /// </summary>
    public enum VersionCode { V1 = 0 }

    public interface ISnmpData
    {
    }

    public sealed class Integer32 : ISnmpData
    {
        internal readonly int Value;
        public Integer32(int value) { Value = value; }
        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }
    }

    public sealed class Gauge32 : ISnmpData
    {
        internal readonly uint Value;
        public Gauge32(long value) { Value = unchecked((uint)value); }
        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }
    }

    public sealed class OctetString : ISnmpData
    {
        internal readonly byte[] Bytes;
        public OctetString(string text) { Bytes = Encoding.UTF8.GetBytes(text); }
        internal OctetString(byte[] bytes) { Bytes = bytes; }
        public override string ToString() { return Encoding.UTF8.GetString(Bytes); }
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        internal readonly uint[] Parts;
        public ObjectIdentifier(string text) { Parts = text.Split('.').Select(x => uint.Parse(x, CultureInfo.InvariantCulture)).ToArray(); }
        internal ObjectIdentifier(uint[] parts) { Parts = parts; }
        public override string ToString() { return string.Join(".", Parts); }
    }

    internal sealed class Null : ISnmpData
    {
        public override string ToString() { return "Null"; }
    }

    public sealed class Variable
    {
        internal readonly ObjectIdentifier Id;
        public ISnmpData Data { get; }
        public Variable(ObjectIdentifier id) : this(id, new Null()) { }
        public Variable(ObjectIdentifier id, ISnmpData data) { Id = id; Data = data; }
    }
}

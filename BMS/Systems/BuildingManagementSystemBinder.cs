/*
 * Serves as the BinaryFormatter binder for BMS files. It first resolves a type only from the
 * listed assemblies, compared by simple name, and then checks the resolved type against an
 * allow-list. Any type that is not found or not allowed raises SerializationException, which
 * aborts the whole read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace BMS.Systems
{
    /// <summary>
    /// Reads a BMS file only into the types such a file holds: those of the program's own
    /// assemblies and the few framework types they keep. Any other type fails the read.
    /// </summary>
    public class BuildingManagementSystemBinder : SerializationBinder
    {
        private static readonly string[] ownAssemblies = { "BMS", "InterfaceLibrary", "SNMP" };
        private static readonly string[] frameworkAssemblies = { "mscorlib", "System" };
        /// <summary>
        /// Also covers the generic comparer that EqualityComparer&lt;string&gt;.Default returns,
        /// which string-keyed collections write, and ObservableCollection's nested SimpleMonitor.
        /// </summary>
        private static readonly Type[] frameworkTypes =
        {
            typeof(Guid), typeof(IPAddress), typeof(List<>), typeof(Dictionary<,>),
            EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition(),
            typeof(ObservableCollection<>).GetNestedType("SimpleMonitor", BindingFlags.NonPublic)
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Version and culture play no part in the check, but the full name is still passed on
            // to Type.GetType.
            string name = new AssemblyName(assemblyName).Name;
            // Type.GetType returns null for a type it cannot find, which lands in the exception
            // below.
            Type type = ownAssemblies.Contains(name) || frameworkAssemblies.Contains(name) ? Type.GetType(typeName + ", " + assemblyName) : null;
            if (type == null || !IsAllowed(type))
                throw new SerializationException(string.Format("Type {0} is not allowed in a BMS file", typeName));
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // A constructed generic needs both its definition and every argument allowed:
            // List<Guid> passes, while List<Version> fails on Version.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            return type.IsPrimitive || type == typeof(string) || ownAssemblies.Contains(type.Assembly.GetName().Name) || frameworkTypes.Contains(type);
        }
    }
}

// Replacement for the MIB compiler of Lextm.SharpSnmpLib (not served by the registries here): our
// own small MIB reader, written from the project's calls. It reads the modules of each file and
// their OBJECT IDENTIFIER and OBJECT-TYPE definitions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lextm.SharpSnmpLib.Mib
{
    public interface IEntity
    {
        string Name { get; }
        string Parent { get; }
        uint Value { get; }
    }

    public interface IModule
    {
        IList<IEntity> Entities { get; }
    }

    public class ObjectIdentifierEntity : IEntity
    {
        public string Name { get; internal set; }
        public string Parent { get; internal set; }
        public uint Value { get; internal set; }
        public override string ToString() { return Name; }
    }

    public class ObjectTypeMacro : ObjectIdentifierEntity
    {
    }

    public class CompilerError
    {
        public string Message { get; }
        internal CompilerError(string message) { Message = message; }
        public override string ToString() { return Message; }
    }

    public class CompilerWarning
    {
    }

    public class Parser
    {
        sealed class Module : IModule
        {
            public IList<IEntity> Entities { get; } = new List<IEntity>();
        }

        static readonly Regex ModuleRegex = new Regex(@"[\w-]+\s+DEFINITIONS\s*::=\s*BEGIN(.*?)\bEND\b", RegexOptions.Singleline);
        /// <summary>
        /// Only a definition whose value is one parent name and one number, such as { parent 3 },
        /// is read; the library's parser also reads longer OID paths and other macros, which this
        /// stub skips.
        /// </summary>
        static readonly Regex EntityRegex = new Regex(@"([\w-]+)\s+(OBJECT\s+IDENTIFIER|OBJECT-TYPE\b.*?)\s*::=\s*\{\s*([\w-]+)\s+(\d+)\s*\}", RegexOptions.Singleline);

        /// <summary>
        /// A file that does not exist raises ArgumentException; a file with no module is an error.
        /// </summary>
        public IEnumerable<IModule> ParseToModules(IEnumerable<string> files, out IEnumerable<CompilerError> errors, out IEnumerable<CompilerWarning> warnings)
        {
            var modules = new List<IModule>();
            var errorList = new List<CompilerError>();
            foreach (string file in files)
            {
                if (!File.Exists(file)) throw new ArgumentException("MIB file does not exist", file);
                string text = Regex.Replace(File.ReadAllText(file), @"--.*", "");
                var found = ModuleRegex.Matches(text).Cast<Match>().ToList();
                if (found.Count == 0) errorList.Add(new CompilerError(string.Format("{0}: no module definition", file)));
                foreach (Match match in found)
                {
                    var module = new Module();
                    foreach (Match entity in EntityRegex.Matches(match.Groups[1].Value))
                    {
                        ObjectIdentifierEntity item = entity.Groups[2].Value.StartsWith("OBJECT-TYPE") ? new ObjectTypeMacro() : new ObjectIdentifierEntity();
                        item.Name = entity.Groups[1].Value;
                        item.Parent = entity.Groups[3].Value;
                        item.Value = uint.Parse(entity.Groups[4].Value);
                        module.Entities.Add(item);
                    }
                    modules.Add(module);
                }
            }
            errors = errorList;
            // This stub never reports a warning, while the library's parser can.
            warnings = new List<CompilerWarning>();
            return modules;
        }
    }
}

using InterfaceLibrary.Scenarios;
using Logger.Logging;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System;
using System.Threading.Tasks;

namespace SNMP
{
    [Serializable]
    public class SNMPCommand : IAction
    {
        /// <summary>
        /// Gets or sets the name of this Command
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the command
        /// </summary>
        public string HEXCommand { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the command argument
        /// </summary>
        public string HEXCommandArgument { get; set; }

        /// <summary>
        /// Gets or sets the decimal representation of the command
        /// </summary>
        public int DECCommand { get; set; }

        /// <summary>
        /// Gets or sets the decimal representation of the command argument 
        /// </summary>
        public int DECCommandArgument { get; set; }

        /// <summary>
        /// Gets or sets the SNMPProperty of the command argument 
        /// </summary>
        private SNMPProperty actionArgumentProperty;

        /// <summary>
        /// Gets or sets the SNMPProperty of the command 
        /// </summary>
        private SNMPProperty actionCommandProperty;

        /// <summary>
        /// Initializes an new instance of the <see cref="SNMPCommand"/> class.
        /// </summary>
        /// <param name="_actionArgumentProperty">The action argument property.</param>
        /// <param name="_actionCommandProperty">The action command property.</param>
        public SNMPCommand(SNMPProperty _actionArgumentProperty, SNMPProperty _actionCommandProperty)
        {
            // Neither property is checked here. A null one fails in Execute and is logged as an
            // unknown error.
            actionArgumentProperty = _actionArgumentProperty;
            actionCommandProperty = _actionCommandProperty;
        }
        
        /// <summary>
        /// Executes the SNMPCommand synchronously
        /// </summary>
        public bool Execute()
        {
            // Failures are logged and not rethrown, so callers, including ExecuteAsync, get no
            // exception from a failed write; the result tells whether both writes succeeded.
            try
            {
                // The single & attempts the command write even if the argument write fails, and
                // success is logged only when both return true. The argument is written before the
                // command, as a signed number, so negative arguments reach the device.
                if (actionArgumentProperty.SetValue(new Integer32(DECCommandArgument))
                  & actionCommandProperty.SetValue(new Integer32(DECCommand)))
                {
                    Log.Write(LogLevel.INFO, String.Format("Command '{0}' with parameter '{1}' executed", Name, DECCommandArgument));
                    return true;
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException e)
            {
                Log.Write(LogLevel.ERROR, e.Message);
            }
            catch (ArgumentException ae)
            {
                Log.Write(LogLevel.ERROR, ae.Message);
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Unknown error happened. Error message: " + e.Message);
            }
            return false;
        }

        void IAction.Execute()
        {
            Execute();
        }

        /// <summary>
        /// Executes the SNMPCommand asynchronously
        /// </summary>
        public void ExecuteAsync()
        {
            // The task is neither returned nor awaited, so calls may overlap and their writes can
            // reach the device in any order.
            Task.Factory.StartNew(() =>
            {
                Execute();
            });
        }
    }
}

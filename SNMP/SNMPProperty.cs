/*
 * Represents one SNMP object on one agent, identified by its OID and the agent's IP address, and
 * holds its current value with change notification through the base class's SetField. RefreshValue
 * reads the object with an SNMP Get and stores the result as text. SetValue writes a given
 * ISnmpData with an SNMP Set. Both retry on timeouts and error responses and report success as a
 * bool, and the async variants run them on a task. The string indexer checks Name and Value for
 * emptiness and keeps IsValid in step with the errors it has recorded.
 */
using InterfaceLibrary.PropertyNotifications.Abstract;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Logger.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace SNMP
{
    [Serializable]
    public class SNMPProperty : PropertyChangedClass, InterfaceLibrary.Connections.IAsyncConnectionProperty
    {
        public string OID { get; set; }
        /// <summary>
        /// Retries allowed after a failed request, so one call can send up to six requests before
        /// giving up.
        /// </summary>
        private const int maxAttempts = 5;
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                base.SetField(ref _name, value, () => Name);
            }
        }
        private object _value;
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                base.SetField(ref _value, value, () => Value);
            }
        }

        //// <remarks>https://msdn.microsoft.com/en-us/library/system.componentmodel.idataerrorinfo(v=vs.110).aspx</remarks>
        public bool IsValid { get; set; }
        /// <summary>
        /// Validates one property by name and returns its error text, or null when valid; only
        /// "Name" and "Value" are recognized and any other name throws ArgumentException.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = null;
                PropertyInfo propertyInfo;
                // A null column name becomes empty and so falls to the default case and throws.
                switch (columnName ?? "")
                {
                    case "Name":
                    case "Value":
                        {
                            propertyInfo = GetType().GetProperty(columnName);
                            // Convert.ToString yields an empty string for null, so a null or empty
                            // Name or Value counts as an error.
                            if (string.IsNullOrEmpty(Convert.ToString(propertyInfo.GetValue(this, null))))
                            {
                                error = string.Format("{0} is not valid", propertyInfo.Name);
                                // Keeps one error per column, so repeated checks of an invalid
                                // property don't make Add fail on a duplicate key.
                                if (!ValidationErrors.ContainsKey(columnName))
                                    ValidationErrors.Add(columnName, error);
                            }
                            else
                            {
                                ValidationErrors.Remove(columnName);
                            }

                            break;
                        }

                    default:
                        {
                            throw new ArgumentException("Unrecognized property: " + columnName);
                        }
                }

                // IsValid covers every column checked so far, not just this one: an empty Name
                // keeps it false even after Value passes.
                if (ValidationErrors.Count > 0)
                    IsValid = false;
                else
                    IsValid = true;
                return error;
            }
        }

        /// <summary>
        /// Always null; errors are reported per column through the indexer instead.
        /// </summary>
        public string Error { get { return null; } }

        /// <summary>
        /// Retry counters for the current read and the current write, kept apart; each goes back to
        /// zero on success or after the last failure.
        /// </summary>
        private int refreshValueAttempt = 0;
        private int setValueAttempt = 0;
        Dictionary<string, string> ValidationErrors = new Dictionary<string, string>();

        /// <summary>
        /// Leaves Value null until a refresh or an assignment sets it.
        /// </summary>
        public SNMPProperty(string oid, string name, IPAddress ipAddress)
        {
            OID = oid;
            Name = name;
            _ipAddress = ipAddress;
        }

        public SNMPProperty(string oid, string name, IPAddress ipAddress, object value)
        {
            OID = oid;
            Name = name;
            Value = value;
            _ipAddress = ipAddress;
        }

        public override string ToString()
        {
            return Name;
        }

        public Task<bool> RefreshValueAsync()
        {
            // Runs the synchronous read on a task whose result is the same bool.
            return Task.Factory.StartNew(() => RefreshValue());

        }

        public Task<bool> SetValueAsync(ISnmpData value)
        {
            return Task.Factory.StartNew(() => SetValue(value));

        }

        private IPAddress _ipAddress;
        /// <summary>
        /// Sends the value to the object's OID in a single-variable Set and returns true once the
        /// agent accepts it, or false after the retries run out.
        /// </summary>
        public bool SetValue(ISnmpData value)
        {
            bool returnResult = false;
            try
            {
                // Uses SNMP v1 on the standard agent port 161. Writes use the write community of the
                // program's settings, while reads use "public".
                Messenger.Set(VersionCode.V1, new IPEndPoint(_ipAddress, 161), new OctetString(SNMPConnection.WriteCommunity), new List<Variable>()
                {
                    new Variable(new ObjectIdentifier(OID), value)

                }, SNMPConnection.Timeout);
                // Reset after success so the next call starts with a full set of retries.
                setValueAttempt = 0;
                returnResult = true;
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                // Retries by calling itself: with the counter at 0 through 4 it increments and
                // tries again, so the sixth failure in a row finds 5, logs and returns false.
                if (setValueAttempt < maxAttempts)
                {
                    Interlocked.Increment(ref setValueAttempt);
                    returnResult = SetValue(value);
                }
                else
                {
                    setValueAttempt = 0;
                    Log.Write(LogLevel.ERROR, string.Format("Timeout expired at {0} during setting value of {1}", _ipAddress.ToString(), Name));
                }
            }
            catch (ErrorException)
            {
                // An error response from the agent is retried like a timeout and shares the same
                // counter.
                if (setValueAttempt < maxAttempts)
                {
                    Interlocked.Increment(ref setValueAttempt);
                    returnResult = SetValue(value);
                }
                else
                {
                    setValueAttempt = 0;
                    Log.Write(LogLevel.ERROR, string.Format("Error in response at {0} during setting value of {1}", _ipAddress.ToString(), Name));
                }
            }

            return returnResult;
        }

        public bool RefreshValue()
        {
            bool returnResult = false;
            try
            {
                var result = Messenger.Get(VersionCode.V1, new IPEndPoint(_ipAddress, 161), new OctetString("public"), new List<Variable>()
                {
                    new Variable(new ObjectIdentifier(OID))
                }, SNMPConnection.Timeout);
                // An empty response leaves Value unchanged and returns false without any retry.
                if (result.Count > 0)
                {
                    // Stores the data's text form, so after a successful read Value is a string
                    // whatever the constructor was given.
                    Value = result.First().Data.ToString();

                    Log.Write(LogLevel.DEBUG, string.Format("Value '{0}' is '{1}'", _name, _value));
                    refreshValueAttempt = 0;
                    returnResult = true;

                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                // Same recursive retry as SetValue, using the read counter: six failed Gets in a
                // row end in a log entry and false.
                if (refreshValueAttempt < maxAttempts)
                {
                    Interlocked.Increment(ref refreshValueAttempt);
                    returnResult = RefreshValue();
                }
                else
                {
                    refreshValueAttempt = 0;
                    Log.Write(LogLevel.ERROR, string.Format("Timeout expired at {0} during refresh of {1}", _ipAddress.ToString(), Name));
                }
            }
            catch (ErrorException)
            {
                if (refreshValueAttempt < maxAttempts)
                {
                    Interlocked.Increment(ref refreshValueAttempt);
                    returnResult = RefreshValue();
                }
                else
                {
                    refreshValueAttempt = 0;
                    Log.Write(LogLevel.ERROR, string.Format("Error in response at {0} during refresh of {1}", _ipAddress.ToString(), Name));
                    returnResult = false;
                }
            }
            return returnResult;
        }
    }
}

/*
 * Models one SNMP controller connection: it checks the settings typed into an editor, parses MIB
 * files into SNMP properties with full OIDs, loads command tables from CSV files, logs in and
 * reads or switches the controller mode. Start ties these together: it needs IsValid, clears old
 * commands and properties, parses the first MIB module, walks its tree with SortNodes, runs
 * InitCommands and then LogIn. Well-known properties such as user ID, password and controller mode
 * are created lazily from RootOID plus fixed suffixes, and SortNodes replaces them with the
 * matching MIB-built properties. ValidationErrors is shared by the indexer and
 * ValidateChildProperties and decides IsValid, whose setter also clears IsConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib;
using InterfaceLibrary;
using System.Net;
using InterfaceLibrary.Collections;
using System.IO;
using Lextm.SharpSnmpLib.Mib;
using System.ComponentModel;
using System.Linq.Expressions;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Adapters;
using InterfaceLibrary.Connections;
using InterfaceLibrary.PropertyNotifications.Abstract;
using SNMP.Scenarios;
using SNMP.Enum;
using System.Reflection;
using SNMP.Scenarios.Commands;
using InterfaceLibrary.Scenarios;
using Logger.Logging;
using Microsoft.VisualBasic.FileIO;
using System.Collections.Concurrent;

namespace SNMP
{
    /// <summary>
    /// Fields marked NonSerialized (_isListening, entities, Errors, Warnings) are not written when
    /// the object is serialized and must be rebuilt, for example by Start.
    /// </summary>
    [Serializable()]
    public class SNMPConnection : PropertyChangedClass, IConnection, IDataErrorInfo
    {
        #region IDataErrorInfo
        /// <summary>
        /// Called with a property name, typically by data binding. It returns the error text or
        /// null, records or removes that error in ValidationErrors as a side effect, and then
        /// recomputes IsValid from the whole dictionary, so an error left on another column or on a
        /// child property keeps IsValid false.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    // Each case guard matches when columnName equals the name that
                    // ExpressionAdapter takes from the lambda; a name with no matching case adds
                    // no error but still recomputes IsValid.
                    case String fn when fn == InterfaceLibrary.Adapters.ExpressionAdapter.GetPropertyName<SNMPConnection>(x => x.StringIPAddress):
                        // The check is made on IPAddress, not on the text: the StringIPAddress
                        // setter stores IPAddress.None whenever parsing fails, so "10.0.0" (two
                        // dots) is reported here as invalid.
                        if (IPAddress == IPAddress.None)
                        {
                            result = "IP address is not valid";
                            if (!ValidationErrors.ContainsKey(columnName))
                                ValidationErrors.Add(columnName, result);
                        }
                        else
                            ValidationErrors.Remove(columnName);
                        break;
                    case String fn2 when fn2 == InterfaceLibrary.Adapters.ExpressionAdapter.GetPropertyName<SNMPConnection>(x => x.RootOID):
                    case String fn3 when fn3 == InterfaceLibrary.Adapters.ExpressionAdapter.GetPropertyName<SNMPConnection>(x => x.RootNodeName):
                    case String fn4 when fn4 == InterfaceLibrary.Adapters.ExpressionAdapter.GetPropertyName<SNMPConnection>(x => x.Name):
                        // These three columns share one check through reflection: the value is
                        // converted to text and null or empty is an error, giving for example
                        // "Name is not valid". RootOID and RootNodeName fall back to constants
                        // when null, so only an explicitly empty string fails for them.
                        PropertyInfo property = this.GetType().GetProperty(columnName);
                        if (string.IsNullOrEmpty(Convert.ToString(property.GetValue(this))))
                        {
                            result = String.Format("{0} is not valid", property.Name);
                            if (!ValidationErrors.ContainsKey(columnName))
                                ValidationErrors.Add(columnName, result);
                        }
                        else
                            ValidationErrors.Remove(columnName);
                        break;
                    case String fn5 when fn5 == InterfaceLibrary.Adapters.ExpressionAdapter.GetPropertyName<SNMPConnection>(x => x.MIBFiles):
                        // At least one MIB file path must be listed; Start passes the list to the
                        // MIB parser.
                        if (MIBFiles.Count == 0)
                        {
                            result = "Select MIB table file";
                            if (!ValidationErrors.ContainsKey(columnName))
                                ValidationErrors.Add(columnName, result);
                        }
                        else
                            ValidationErrors.Remove(columnName);
                        break;
                }
                // Child properties add errors keyed by their OID in ValidateChildProperties, so
                // IsValid turns true only when neither column errors nor child errors remain.
                if (ValidationErrors.Count == 0)
                    IsValid = true;
                else
                    IsValid = false;

                return result;
            }

        }
        /// <summary>
        /// No object-level error is reported; all errors are per column.
        /// </summary>
        public string Error => null;
        #endregion
        #region Fields
        /// <summary>
        /// rootOIDAddress is the default RootOID and the starting OID that Start gives SortNodes;
        /// the suffix constants below are appended to RootOID with a dot, e.g. "1.3.6.1.4.1" + "."
        /// + userIDOIDAddress.
        /// </summary>
        public const string rootOIDAddress = "1.3.6.1.4.1";
        public const string userIDOIDAddress = "28634.5.1227425556.5.24470.0";
        public const string passwordOIDAddress = "28634.5.1227425556.5.24524.0";
        public const string actionCommandOIDAddress = "28634.5.1227425556.5.24551.0";
        public const string actionArgumentOIDAddress = "28634.5.1227425556.3.24550.0";
        public const string controllerModeGetOIDAddress = "28634.5.1227425556.1.9887.0";
        public const string controllerModeSetOIDAddress = "28634.5.1227425556.3.8315.0";
        /// <summary>
        /// Initial values of the lazily created user ID and password properties; LogIn converts
        /// them with Convert.ToInt32, so they must stay integer text.
        /// </summary>
        public const string defaultPassword = "0";
        public const string defaultUserID = "0";
        public const string rootNodeName = "enterprises";

        /// <summary>
        /// SortNodes compares these names with MIB node names to decide which lazy property a
        /// parsed property replaces; trapAlarmsName is instead a name prefix used by Alarms.
        /// </summary>
        public const string actionCommandName = "pfActionCommand";
        public const string actionArgumentName = "pfActionArgument";
        public const string userIDName = "pfUserIDnumber";
        public const string passwordName = "pfPassword";
        public const string controllerModeGetName = "vfControllerMode";
        public const string controllerModeSetName = "pfControllerMode";
        public const string trapAlarmsName = "tAlarmText";

        public static readonly int Timeout = 3000;
        /// <summary>
        /// The SNMP community that writes to a controller, from the setting SnmpWriteCommunity
        /// ("private" when unset).
        /// </summary>
        public static readonly string WriteCommunity = System.Configuration.ConfigurationManager.AppSettings["SnmpWriteCommunity"] ?? "private";

        /// <summary>
        /// A null address is read back as IPAddress.None by the IPAddress getter, which the indexer
        /// treats as invalid.
        /// </summary>
        IPAddress _ipAddress;
        bool _isValid;
        bool _isConnected;
        bool _isMonitoring;
        [NonSerialized()]
        bool _isListening;
        string _stringIPAddress;
        string _mibRootOID;
        string _mibRootNode;
        string _name;

        /// <summary>
        /// Lazily created by their getters from RootOID and IPAddress at the moment of first
        /// access; later changes to RootOID or the address do not rebuild them.
        /// </summary>
        SNMPProperty actionArgumentProperty;
        SNMPProperty actionCommandProperty;
        SNMPProperty userIDProperty;
        SNMPProperty passwordProperty;
        SNMPProperty selectedSNMPProperty;
        SNMPProperty controllerModeSetProperty;
        SNMPProperty controllerModeGetProperty;
        SNMPCommand selectedSNMPCommand;
        ControllerMode controllerMode;
        /// <summary>
        /// Keys are property names from the indexer or OIDs from ValidateChildProperties; values
        /// are messages, left empty for child errors. Any entry makes IsValid false.
        /// </summary>
        Dictionary<string, string> ValidationErrors = new Dictionary<string, string>();
        ObservablePropertyChangedCollection<IConnectionProperty> connectionProperties;

        List<ExternalValue> externalValues;
        List<BinaryOutput> binaryOutputs;
        List<SNMPCommand> snmpCommands;
        [NonSerialized()]
        List<IEntity> entities;

        /// <summary>
        /// Filled by the MIB parser during Start through out parameters.
        /// </summary>
        [NonSerialized()]
        private IEnumerable<CompilerError> Errors;
        [NonSerialized()]
        private IEnumerable<CompilerWarning> Warnings;

        Guid iD;
        bool isInEditMode;
        List<string> mibFiles;
        #endregion
        #region Properties
        public Guid ID
        {
            get { return iD; }
            set { iD = value; }
        }
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetField(ref _name, value, () => Name);
            }
        }
        [InterfaceLibrary.Scenarios.Attributes.ScenarioOperandPropertyInfoList]
        public ObservablePropertyChangedCollection<IConnectionProperty> ConnectionProperties
        {
            get { return connectionProperties; }
            // Builds a new collection and copies only the SNMPProperty items from value, so other
            // IConnectionProperty implementations are dropped and later changes to the passed
            // collection are not seen here.
            set
            {
                connectionProperties = new ObservablePropertyChangedCollection<IConnectionProperty>();
              
                foreach (IConnectionProperty property in value.OfType<SNMPProperty>())
                    this.connectionProperties.Add(property);

                OnPropertyChanged(() => ConnectionProperties);
            }
        }
        public ControllerMode ControllerMode
        {
            // While connected, each read fetches the mode from the device and parses its text with
            // Enum.TryParse, which accepts a member name or a number. A mode that differs from the
            // stored one clears _isMonitoring and goes through the setter, which writes it back
            // and stores it; an equal mode sets _isMonitoring. While disconnected the stored mode
            // is reset to Off without a change notification.
            get
            {
                if (IsConnected)
                {
                    ControllerModeGetProperty.RefreshValue();

                    ControllerMode newMode;
                    string valueString = ControllerModeGetProperty.Value.ToString();
                    if (System.Enum.TryParse<ControllerMode>(valueString, out newMode))
                    {
                        if (newMode != controllerMode)
                        {
                            _isMonitoring = false;
                            ControllerMode = newMode;
                        }
                        else
                            _isMonitoring = true;
                    }
                }
                else
                    controllerMode = ControllerMode.Off;
                return controllerMode;
            }
            set
            {
                // Nothing happens when the value equals the stored mode. Otherwise the device
                // write always happens, but the stored mode and log change only while
                // _isMonitoring is false; when the last read matched (_isMonitoring true), the
                // stored mode waits until the next getter read sees the new mode on the device.
                if (controllerMode != value)
                {
                    // lock(this) keeps the device write and the stored mode update from
                    // interleaving between threads that switch the mode at the same time.
                    lock (this)
                    {
                        ControllerModeSetProperty.SetValue(new Integer32((Int32)value));
                        if (!_isMonitoring)
                        {
                            SetField(ref controllerMode, value, () => ControllerMode);
                            Log.Write(LogLevel.INFO, string.Format("Mode switched to {0}", value));
                        }
                    }
                }
            }
        }
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set { isInEditMode = value; }
        }
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                // Every assignment, including each recompute in the indexer, first sets
                // IsConnected to false, so Start must run again after settings are re-validated.
                IsConnected = false;
                SetField(ref _isValid, value, () => IsValid);
            }
        }
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                SetField(ref _isConnected, value, () => IsConnected);
            }
        }
        public bool IsListening
        {
            get
            {
                return _isListening;
            }

            set
            {
                SetField(ref _isListening, value, () => IsListening);
            }
        }
        public IPAddress IPAddress
        {
            get
            {
                // Callers never see null; IPAddress.None stands for an unset or unparsable
                // address.
                if (_ipAddress == null)
                    return IPAddress.None;

                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
            }
        }
        public string StringIPAddress
        {
            get
            {
                return _stringIPAddress;
            }

            set
            {
                // The text is stored and announced before parsing. Besides IPAddress.TryParse it
                // needs at least three dots, so short forms such as "10.1" and IPv6 text such as
                // "::1" both end as IPAddress.None. The IPAddress assignment itself raises no
                // notification.
                SetField(ref _stringIPAddress, value, () => StringIPAddress);
                IPAddress IPaddr;

                int count = value.Count(x => x == '.');
                if (IPAddress.TryParse(value, out IPaddr) && count >= 3)
                    IPAddress = IPaddr;
                else
                    IPAddress = IPAddress.None;
            }
        }
        public string RootOID
        {
            get
            {
                // Falls back to the constant without storing it, whereas RootNodeName stores its
                // default in the field on first read.
                if (_mibRootOID == null)
                    return rootOIDAddress;

                return _mibRootOID;
            }
            set
            {
                SetField(ref _mibRootOID, value, () => RootOID);
            }
        }
        public string RootNodeName
        {
            get
            {
                if (_mibRootNode == null)
                    _mibRootNode = rootNodeName;

                return _mibRootNode;
            }
            set
            {
                SetField(ref _mibRootNode, value, () => RootNodeName);
            }
        }
        public List<IEntity> Entities
        {
            get
            {
                return entities;
            }
            set
            {
                entities = value;
            }
        }
        public List<string> MIBFiles
        {
            get
            {
                return mibFiles;
            }
            set
            {
                mibFiles = value;
            }
        }
        public List<BinaryOutput> BinaryOutputs
        {
            get
            {
                // When unset, a new empty list is returned and not kept, so items added to it are
                // lost; InitCommands assigns a list first and then adds to it.
                if (binaryOutputs == null)
                    return new List<BinaryOutput>();

                return binaryOutputs;
            }
            set
            {
                SetField(ref binaryOutputs, value, () => BinaryOutputs);
            }
        }
        public List<ExternalValue> ExternalValues
        {
            get
            {
                // Same rule as BinaryOutputs: an unset list reads as a new, unstored empty list.
                if (externalValues == null)
                    return new List<ExternalValue>();

                return externalValues;
            }
            set
            {
                SetField(ref externalValues, value, () => ExternalValues);
            }
        }
        public SNMPCommand SelectedSNMPCommand
        {
            get
            {
                return selectedSNMPCommand;
            }
            set
            {
                SetField(ref selectedSNMPCommand, value, () => SelectedSNMPCommand);
            }
        }
        public List<SNMPCommand> SNMPCommands
        {
            get
            {
                return snmpCommands;
            }
            set
            {
                SetField(ref snmpCommands, value, () => SNMPCommands);
            }
        }
        public SNMPProperty SelectedSNMPProperty
        {
            get
            {
                // While connected, each read refreshes the value from the device, so binding to
                // this property causes a network request per read.
                if (IsConnected && selectedSNMPProperty != null)
                {
                    selectedSNMPProperty.RefreshValue();
                }
                return selectedSNMPProperty;
            }
            set
            {
                SetField(ref selectedSNMPProperty, value, () => SelectedSNMPProperty);
            }
        }
        public List<SNMPProperty> Alarms
        {
            get
            {
                // Builds a new list on each call with the properties whose name starts with
                // trapAlarmsName; null is returned when no collection is set.
                if (ConnectionProperties != null)
                    return connectionProperties.OfType<SNMPProperty>().Where(x => x.Name.StartsWith(trapAlarmsName)).ToList();

                return null;
            }
        }
        public SNMPProperty ActionArgumentProperty
        {
            get
            {
                // Created on first read with an initial value of 0. In edit mode the handler is
                // removed and added again, so repeated reads leave exactly one subscription to
                // ValidateChildProperties.
                if (actionArgumentProperty == null)
                {
                    string actionArgumentOid = String.Format("{0}.{1}", RootOID, actionArgumentOIDAddress);
                    actionArgumentProperty = new SNMPProperty(actionArgumentOid, actionArgumentName, IPAddress, 0);
                }
                if (IsInEditMode)
                {
                    actionArgumentProperty.PropertyChanged -= ValidateChildProperties;
                    actionArgumentProperty.PropertyChanged += ValidateChildProperties;
                }
                return actionArgumentProperty;
            }
            set
            {
                // The handler is removed from the old object only in edit mode; the new object is
                // subscribed on the next read in edit mode.
                if (actionArgumentProperty != null && IsInEditMode)
                    actionArgumentProperty.PropertyChanged -= ValidateChildProperties;

                actionArgumentProperty = value;
            }
        }
        public SNMPProperty ActionCommandProperty
        {
            get
            {
                if (actionCommandProperty == null)
                {
                    string actionCommandOid = String.Format("{0}.{1}", RootOID, actionCommandOIDAddress);
                    actionCommandProperty = new SNMPProperty(actionCommandOid, actionCommandName, IPAddress, 0);
                }
                if (IsInEditMode)
                {
                    actionCommandProperty.PropertyChanged -= ValidateChildProperties;
                    actionCommandProperty.PropertyChanged += ValidateChildProperties;
                }
                return actionCommandProperty;
            }
            set
            {
                if (actionCommandProperty != null && IsInEditMode)
                    actionCommandProperty.PropertyChanged -= ValidateChildProperties;

                actionCommandProperty = value;
            }
        }
        public SNMPProperty UserIDProperty
        {
            get
            {
                if (userIDProperty == null)
                {
                    string userIDOid = String.Format("{0}.{1}", RootOID, userIDOIDAddress);
                    // Starts with defaultUserID, which LogIn later writes to the device as an
                    // Integer32.
                    userIDProperty = new SNMPProperty(userIDOid, userIDName, IPAddress, defaultUserID);
                }
                if (IsInEditMode)
                {
                    userIDProperty.PropertyChanged -= ValidateChildProperties;
                    userIDProperty.PropertyChanged += ValidateChildProperties;
                }
                return userIDProperty;
            }
            set
            {
                if (userIDProperty != null && IsInEditMode)
                    userIDProperty.PropertyChanged -= ValidateChildProperties;

                userIDProperty = value;
            }
        }
        public SNMPProperty PasswordProperty
        {
            get
            {
                if (passwordProperty == null)
                {
                    string passwordOid = String.Format("{0}.{1}", RootOID, passwordOIDAddress);
                    // Starts with defaultPassword; LogIn writes it together with the user ID.
                    passwordProperty = new SNMPProperty(passwordOid, passwordName, IPAddress, defaultPassword);
                }
                if (IsInEditMode)
                {
                    passwordProperty.PropertyChanged -= ValidateChildProperties;
                    passwordProperty.PropertyChanged += ValidateChildProperties;
                }
                return passwordProperty;
            }
            set
            {
                if (passwordProperty != null && IsInEditMode)
                    passwordProperty.PropertyChanged -= ValidateChildProperties;

                passwordProperty = value;
            }
        }
        public SNMPProperty ControllerModeGetProperty
        {
            get
            {
                if (controllerModeGetProperty == null)
                {
                    string controllerModeGetOID = String.Format("{0}.{1}", RootOID, controllerModeGetOIDAddress);
                    // Starts at ControllerMode.Off until the ControllerMode getter refreshes it
                    // from the device.
                    controllerModeGetProperty = new SNMPProperty(controllerModeGetOID, controllerModeGetName, IPAddress, ControllerMode.Off);
                }
                if (IsInEditMode)
                {
                    controllerModeGetProperty.PropertyChanged -= ValidateChildProperties;
                    controllerModeGetProperty.PropertyChanged += ValidateChildProperties;
                }
                return controllerModeGetProperty;
            }
            set
            {
                if (controllerModeGetProperty != null && IsInEditMode)
                    controllerModeGetProperty.PropertyChanged -= ValidateChildProperties;

                controllerModeGetProperty = value;
            }
        }
        public SNMPProperty ControllerModeSetProperty
        {
            get
            {
                if (controllerModeSetProperty == null)
                {
                    string controllerModeSetOID = String.Format("{0}.{1}", RootOID, controllerModeSetOIDAddress);
                    // Starts with a null value; the ControllerMode setter writes the mode through
                    // it as an Integer32.
                    controllerModeSetProperty = new SNMPProperty(controllerModeSetOID, controllerModeSetName, IPAddress, null);
                }
                if (IsInEditMode)
                {
                    controllerModeSetProperty.PropertyChanged -= ValidateChildProperties;
                    controllerModeSetProperty.PropertyChanged += ValidateChildProperties;
                }
                return controllerModeSetProperty;
            }
            set
            {
                if (controllerModeSetProperty != null && IsInEditMode)
                    controllerModeSetProperty.PropertyChanged -= ValidateChildProperties;

                controllerModeSetProperty = value;
            }
        }
        #endregion
        /// <summary>
        /// Every constructor creates empty collections and a new Guid; IPAddress stays unset here
        /// and reads as IPAddress.None.
        /// </summary>
        public SNMPConnection()
        {
            MIBFiles = new List<string>();
            connectionProperties = new ObservablePropertyChangedCollection<IConnectionProperty>();
            SNMPCommands = new List<SNMPCommand>();
            ID = Guid.NewGuid();
        }
        public SNMPConnection(IPAddress _ipAddress, List<string> _mibFiles)
        {
            MIBFiles = new List<string>();
            connectionProperties = new ObservablePropertyChangedCollection<IConnectionProperty>();
            SNMPCommands = new List<SNMPCommand>();
            // Sets the address directly, so StringIPAddress stays null and the indexer still
            // judges the IP column by IPAddress.
            IPAddress = _ipAddress;
            // Replaces the empty list created above with the caller's list; passing null leaves
            // MIBFiles null.
            MIBFiles = _mibFiles;
            ID = Guid.NewGuid();
        }
        public SNMPConnection(string _ipAddress, List<string> _mibFiles)
        {
            MIBFiles = new List<string>();
            connectionProperties = new ObservablePropertyChangedCollection<IConnectionProperty>();
            SNMPCommands = new List<SNMPCommand>();
            // Goes through the StringIPAddress setter, so the text is parsed and a bad address
            // becomes IPAddress.None.
            StringIPAddress = _ipAddress;
            MIBFiles = _mibFiles;
            ID = Guid.NewGuid();
        }

        #region Methods
        /// <summary>
        /// Reads three CSV files. Commands.csv fills SNMPCommands directly, each ExternalValues.csv
        /// row becomes one ExternalValue named "External value 1", "External value 2" and so on,
        /// and BinaryOutputs.csv rows are taken in pairs as set and reset commands.
        /// </summary>
        public void InitCommands()
        {
            Log.Write(LogLevel.INFO, "Reading configuration files");
            SNMPCommands = GetCommandsFromFile("Commands.csv");

            ExternalValues = new List<ExternalValue>();
            int currentExternalValueIndex = 1;
            foreach (SNMPCommand command in GetCommandsFromFile("ExternalValues.csv"))
            {
                ExternalValue currentValue = new ExternalValue();

                currentValue.Name = String.Format("External value {0}", currentExternalValueIndex);
                currentValue.SetCommand = command;
                ExternalValues.Add(currentValue);
                currentExternalValueIndex++;
            }

            BinaryOutputs = new List<BinaryOutput>();
            int currentBinaryOutputIndex = 1;
            BinaryOutput currentOutput = null;
            foreach (SNMPCommand command in GetCommandsFromFile("BinaryOutputs.csv"))
            {
                // Odd rows start a new output with the set command and even rows add the reset
                // command and store it. Rows 1 and 2 give "Binary output 0" ((1 - 1) / 2 = 0) and
                // rows 3 and 4 give "Binary output 1"; an odd last row is never added.
                if (currentBinaryOutputIndex % 2 == 1)
                {
                    currentOutput = new BinaryOutput();
                    currentOutput.Name = String.Format("Binary output {0}", (currentBinaryOutputIndex - 1) / 2);
                    currentOutput.SetCommand = command;
                }
                else
                    if (currentOutput != null)
                {
                    currentOutput.ResetCommand = command;

                    BinaryOutputs.Add(currentOutput);
                }
                currentBinaryOutputIndex++;
            }
            Log.Write(LogLevel.INFO, "Configuration files OK");
        }
        List<SNMPCommand> GetCommandsFromFile(string filename)
        {
            List<SNMPCommand> snmpCommands = new List<SNMPCommand>();

            // The folder is three levels above the current working directory, not the executable
            // folder: for C:\a\b\c\d it is C:\a, and the file is read from C:\a\SNMP\Config\.
            string exeFolder = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.FullName;
            string commandsFile = Path.Combine(exeFolder, @"SNMP\Config\", filename);
            try
            {
                using (TextFieldParser parser = new TextFieldParser(commandsFile))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(";");
                    while (!parser.EndOfData)
                    {
                        //Processing row
                        string[] fields = parser.ReadFields();
                        // Rows without exactly five fields are skipped silently. The fields are
                        // hex command, decimal command, name, hex argument and decimal argument; a
                        // decimal field that does not parse leaves that value unset on the
                        // command.
                        if (fields.Length == 5)
                        {
                            // Every command shares the lazily created action argument and action
                            // command properties, so it uses whichever objects SortNodes placed
                            // there before InitCommands ran.
                            SNMPCommand command = new SNMPCommand(ActionArgumentProperty, ActionCommandProperty);

                            command.HEXCommand = fields[0];
                            {
                                int decCommand;
                                if (int.TryParse(fields[1], out decCommand))
                                    command.DECCommand = decCommand;
                            }
                            command.Name = fields[2];
                            command.HEXCommandArgument = fields[3];
                            {
                                int decCommandArgument;
                                if (int.TryParse(fields[4], out decCommandArgument))
                                    command.DECCommandArgument = decCommandArgument;
                            }

                            snmpCommands.Add(command);
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Log.Write(LogLevel.WARN, string.Format("File {0} not found", commandsFile));
            }
            return snmpCommands;
        }
        public void Start()
        {
            try
            {
                // IsValid is set only by the indexer, so it stays false until the editor has
                // queried the columns.
                if (!IsValid)
                {
                    Log.Write(LogLevel.ERROR, "Check you input values.");
                    return;
                }
                // Clearing first means a repeated Start does not add duplicate commands or
                // properties.
                SNMPCommands.Clear();
                ConnectionProperties.Clear();
                IsConnected = false;
                Parser parser = new Parser();
                // Only the first parsed module is used; its entities are kept for SortNodes.
                var modules = parser.ParseToModules(MIBFiles, out Errors, out Warnings);
                if (modules.Count() > 0)
                {
                    IModule module = modules.First();
                    Entities = module.Entities.ToList();
                    // The walk starts from the constant node name and OID, not from the RootOID
                    // and RootNodeName properties.
                    SortNodes(Entities, rootNodeName, rootOIDAddress);
                    InitCommands();
                    if (LogIn())
                    {
                        // IsConnected is still false here, so the getter returns Off and resets
                        // the stored mode to Off, and the setter then sees no change.
                        ControllerMode = ControllerMode;

                        Log.Write(LogLevel.INFO, string.Format("Connecting with login {0}", UserIDProperty.Value));
                        Log.Write(LogLevel.INFO, "Connection started");
                        // The connection is marked only when both login writes succeed; a failed
                        // login leaves IsConnected false without a log entry.
                        IsConnected = true;
                    }
                }
                else
                {
                    Log.Write(LogLevel.ERROR, "No modules were parsed from MIB file");
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                Log.Write(LogLevel.ERROR, "Timeout expired");
            }
            catch (ArgumentException)
            {
                Log.Write(LogLevel.ERROR, "MIB file does not exist");
            }
            catch (Exception exc)
            {
                Log.Write(LogLevel.ERROR, exc.Message);
            }
        }
        public bool LogIn()
        {
            // The non-short-circuit & makes the password write run even when the user ID write
            // fails; the result is true only when both succeed. The stored values are converted to
            // integers first, so "0" is sent as 0.
            return UserIDProperty.SetValue(new Integer32(Convert.ToInt32(UserIDProperty.Value))) &
                PasswordProperty.SetValue(new Integer32(Convert.ToInt32(PasswordProperty.Value)));
        }
        /// <summary>
        /// Walks the flat entity list as a tree. For each entity whose Parent is nodeName, an
        /// ObjectTypeMacro becomes an SNMPProperty at oid + "." + Value; any other entity becomes
        /// the parent for a recursive call with its OID appended. E.g. a node with Value 5 under
        /// enterprises gives "1.3.6.1.4.1.5", and an object under it with Value 2 gives
        /// "1.3.6.1.4.1.5.2".
        /// </summary>
        void SortNodes(List<IEntity> tree, string nodeName, string oid)
        {
            foreach (var node in tree)
            {
                if (node.Parent == nodeName)
                {
                    if (node is ObjectTypeMacro)
                    {
                        string connectionPropertyOid = string.Format("{0}.{1}", oid, node.Value);
                        IConnectionProperty connectionProperty = new SNMPProperty(connectionPropertyOid, node.Name, IPAddress);
                        connectionProperties.Add(connectionProperty);
                        //refreshing connectionProperty value
                        foreach (PropertyInfo info in GetType().GetProperties())
                        {
                            // Reading each SNMPProperty property through reflection creates the
                            // lazy defaults. SelectedSNMPProperty is skipped because it can be null
                            // here.
                            if (info.PropertyType == typeof(SNMPProperty) && info.Name != ExpressionAdapter.GetPropertyName<SNMPProperty>(() => SelectedSNMPProperty))
                            {
                                // Reading the property creates its lazy default. On a name match
                                // the default value is copied into the parsed property, which then
                                // replaces the lazy one, so the object in ConnectionProperties and
                                // the one used by LogIn become the same.
                                SNMPProperty argSNMPProperty = info.GetValue(this) as SNMPProperty;
                                if (connectionProperty.Name == argSNMPProperty.Name)
                                {
                                    connectionProperty.Value = argSNMPProperty.Value;
                                    info.SetValue(this, connectionProperty);
                                }
                            }
                        }
                    }
                    else
                        SortNodes(tree.Where(x => x.Parent != nodeName).ToList(), node.Name, string.Format("{0}.{1}", oid, node.Value));
                }
            }
        }
        /// <summary>
        /// Refreshes the controller mode through the getter and setter, reloads the selected
        /// property, and copies its value into the ConnectionProperties entry with the same name so
        /// the list shows the latest value.
        /// </summary>
        public void UpdateModel()
        {
            this.ControllerMode = ControllerMode;
            SelectedSNMPProperty.RefreshValue();
            var connectionProperty = ConnectionProperties.
                Where(x => x.Name == SelectedSNMPProperty.Name).FirstOrDefault();
            if (connectionProperty != null)
            {
                connectionProperty.Value = SelectedSNMPProperty.Value;
            }
        }
        /// <summary>
        /// Subscribed to child properties only in edit mode. On a Name or Value change, any error
        /// from the child's own indexer records its OID in ValidationErrors and a clean result
        /// removes it; the change notification then lets bindings query this class's indexer again,
        /// which recomputes IsValid.
        /// </summary>
        void ValidateChildProperties(object sender, PropertyChangedEventArgs e)
        {
            SNMPProperty snmpProperty = sender as SNMPProperty;

            if (e.PropertyName == "Name" || e.PropertyName == "Value")
            {
                if ((snmpProperty["Name"] != null) || (snmpProperty["Value"] != null))
                {
                    if (!ValidationErrors.ContainsKey(snmpProperty.OID))
                        ValidationErrors.Add(snmpProperty.OID, string.Empty);
                }
                else
                    ValidationErrors.Remove(snmpProperty.OID);

                OnPropertyChanged("");
            }
        }
        /// <summary>
        /// Builds a new list on each call. Both parameters start with null values, and the same
        /// parameterA instance is passed to all four commands.
        /// </summary>
        public List<IActionCommand> GetActionCommands()
        {
            List<IActionCommand> list = new List<IActionCommand>();

            CommandParameter parameterA = new CommandParameter("SNMP property", null);
            CommandParameter parameterB = new CommandParameter("SNMP Value", null);

            list.Add(new SetExternalValueCommand(this, parameterA, parameterB));
            list.Add(new RunCommand(this, parameterA));
            list.Add(new SetModeCommand(this, parameterA));
            list.Add(new SetRemoteSwitchCommand(this, parameterA, parameterB));
            
            return list;
        }
        #endregion
    }
}

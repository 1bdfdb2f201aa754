/*
 * Holds one scenario condition and tests it on demand: which object to read, which named value on
 * it, a comparison operator and the value to compare against. Evaluate finds the current value by
 * reflection. It then compares according to that value's runtime type, reading the stored
 * comparison value through its string form. Property setters go through the inherited SetField,
 * while the full constructor writes the fields directly.
 */
using System;
using System.Linq;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Connections;
using InterfaceLibrary.Scenarios.Attributes;
using InterfaceLibrary.Collections;
using System.Reflection;
using System.Globalization;
using InterfaceLibrary.PropertyNotifications.Abstract;

namespace InterfaceLibrary.Scenarios
{
    [Serializable()]
    public class ScenarioCondition : PropertyChangedClass
    {
        private INamedObject _operand;
        private string _operandPropertyName;
        /// <summary>
        /// Evaluate reads this only through ToString, apart from a null check, so a stored "5" and
        /// a stored 5 behave alike.
        /// </summary>
        private object _operandPropertyValue;
        private BoolCompareOperator _boolCompareOperator;
        private BoolOperator _boolOperator;

        public BoolOperator BoolOperator
        {
            get { return _boolOperator; }
            set { SetField(ref _boolOperator, value, () => BoolOperator); }
        }

        public INamedObject Operand
        {
            get { return _operand; }
            set { SetField(ref _operand, value, () => Operand); }
        }
        
        public string OperandPropertyName
        {
            get { return _operandPropertyName; }
            set { SetField(ref _operandPropertyName, value, () => OperandPropertyName); }
        }
        
        public BoolCompareOperator BoolCompareOperator
        {
            get { return _boolCompareOperator; }
            set { SetField(ref _boolCompareOperator, value, () => BoolCompareOperator); }
        }
        
        public object OperandPropertyValue
        {
            get { return _operandPropertyValue; }
            set { SetField(ref _operandPropertyValue, value, () => OperandPropertyValue); }
        }

        public ScenarioCondition()
        {
        }

        /// <summary>
        /// Writes the fields directly, bypassing the setters and SetField.
        /// </summary>
        public ScenarioCondition(BoolOperator boolOperator, INamedObject operand, string operandPropertyName, BoolCompareOperator boolCompareOperator, object operandPropertyValue)
        {
            _boolOperator = boolOperator;
            _operand = operand;
            _operandPropertyName = operandPropertyName;
            _operandPropertyValue = operandPropertyValue;
            _boolCompareOperator = boolCompareOperator;
        }
        
        /// <summary>
        /// Returns false for a missing property, a null value or comparison value, an unsupported
        /// value type, a failed parse or an operator the value type does not handle.
        /// </summary>
        public bool Evaluate()
        {
            bool result = false;

            object value;
            PropertyInfo[] properties;
            
            // For a connection, the named value is not a CLR property but an item of its property
            // collection. That collection is reached through the property marked
            // ScenarioOperandPropertyInfoList.
            if (Operand is IConnection)
            {
                var connection = Operand as IConnection;

                properties = connection.GetType().GetProperties();
                // Only the first marked property is used, and GetProperties does not promise an
                // order when several are marked.
                var systemVars = properties.Where(prop => Attribute.IsDefined(prop, typeof(ScenarioOperandPropertyInfoList))).FirstOrDefault();
                var boundList = systemVars.GetValue(connection) as ObservablePropertyChangedCollection<IConnectionProperty>;
                // Takes the Value of the first item whose Name matches exactly, case-sensitive; no
                // match leaves value null, so Evaluate returns false.
                value = boundList.Where(x => x.Name == OperandPropertyName).FirstOrDefault()?.Value;
            }
            else
            {
                properties = Operand.GetType().GetProperties();
                // Searches public properties by exact name; an unknown name leaves value null.
                var property = properties.Where(x => x.Name == OperandPropertyName).FirstOrDefault();
                value = property?.GetValue(Operand);
            }


            double operandPropertyValueDouble;
            double valueDouble;

            bool operandPropertyValueDoubleResult;
            bool valueDoubleResult;

            bool operandPropertyValueBoolResult;
            bool valueBoolResult;
            Boolean operandPropertyValueBool;
            Boolean valueBool;
            
            // Both sides must be non-null, otherwise result stays false for any operator; even
            // NotEqual against a missing value is false.
            if (value != null && OperandPropertyValue != null)
            {
                // Dispatch uses the type of the value read, not the stored comparison value. Any
                // other type, such as Int64, Single or DateTime, gives false.
                switch (value.GetType().FullName)
                {
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Double":
                    case "System.Decimal":
                        // Both sides go through strings and a current-culture double parse. For
                        // example, value 7 (Int32) with stored "10" and Less gives 7 < 10, so
                        // true.
                        operandPropertyValueDoubleResult = double.TryParse(OperandPropertyValue.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out operandPropertyValueDouble);
                        valueDoubleResult = double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out valueDouble);
                        if (operandPropertyValueDoubleResult && valueDoubleResult)
                        {
                            // Like, and any operator not listed, leaves result false for numbers.
                            switch (BoolCompareOperator)
                            {
                                case BoolCompareOperator.Equal:
                                    result = valueDouble == operandPropertyValueDouble;
                                    break;
                                case BoolCompareOperator.NotEqual:
                                    result = valueDouble != operandPropertyValueDouble;
                                    break;
                                case BoolCompareOperator.LessOrEqual:
                                    result = valueDouble <= operandPropertyValueDouble;
                                    break;
                                case BoolCompareOperator.Less:
                                    result = valueDouble < operandPropertyValueDouble;
                                    break;
                                case BoolCompareOperator.MoreOrEqual:
                                    result = valueDouble >= operandPropertyValueDouble;
                                    break;
                                case BoolCompareOperator.More:
                                    result = valueDouble > operandPropertyValueDouble;
                                    break;
                            }
                        }
                        break;
                    case "System.String":
                        switch (BoolCompareOperator)
                        {
                            case BoolCompareOperator.Equal:
                                // Ordinal, case-sensitive comparison of the untrimmed string
                                // forms.
                                result = value.ToString() == OperandPropertyValue.ToString();
                                break;
                            case BoolCompareOperator.NotEqual:
                                result = value.ToString() != OperandPropertyValue.ToString();
                                break;
                            case BoolCompareOperator.Like:
                                // Trimming happens for Like only.
                                var str = value.ToString().Trim();
                                var pattern = OperandPropertyValue.ToString().Trim();
                                var strStart = @"{0:";
                                var strEnd = @"}";
                                var symb = '*';
                                // A pattern wrapped as {0:...} is a fixed-width mask in which '*'
                                // matches any single character; any other pattern is a substring
                                // test.
                                if (pattern.StartsWith(strStart) & pattern.LastIndexOf(strEnd) == pattern.Length - strEnd.Length)
                                {
                                    var format = pattern.Substring(strStart.Length, pattern.Length - strStart.Length - strEnd.Length).Trim();
                                    // The mask needs at least one '*' and must be exactly as long
                                    // as the trimmed value, else result stays false. For example,
                                    // "{0:AB-**}" gives mask "AB-**", which matches "AB-12"
                                    // because A, B and - agree, but not "AB-123".
                                    if (format.Contains(symb) && format.Length == str.Length)
                                    {
                                        var chars = format.ToCharArray();
                                        var tmpResult = true;
                                        for (int i = 0; i < chars.Length; i++)
				                        {
                                            if (chars[i] != symb)
                                            {
                                                // Does not stop at a mismatch; tmpResult stays true
                                                // only if every non-'*' position matches.
                                                tmpResult = tmpResult && (chars[i] == str[i]);
                                            }
				                        }
                                        result = tmpResult;
                                    }
                                }
                                else if (str.Contains(pattern))
                                    result = true;
                                break;
                        }
                        break;
                    case "System.Boolean":
                        // Boolean.TryParse accepts only "true" or "false" in any letter case, with
                        // surrounding whitespace, so a stored "yes" or 1 yields false.
                        operandPropertyValueBoolResult = Boolean.TryParse(OperandPropertyValue.ToString(), out operandPropertyValueBool);
                        valueBoolResult = Boolean.TryParse(value.ToString(), out valueBool);
                        if (operandPropertyValueBoolResult && valueBoolResult)
                        {
                            // Only Equal and NotEqual apply to booleans; other operators leave
                            // result false.
                            switch (BoolCompareOperator)
                            {
                                case BoolCompareOperator.Equal:
                                    result = valueBool == operandPropertyValueBool;
                                    break;
                                case BoolCompareOperator.NotEqual:
                                    result = valueBool != operandPropertyValueBool;
                                    break;
                            }
                        }

                        break;
                }
            }
            return result;
        }
    }
}

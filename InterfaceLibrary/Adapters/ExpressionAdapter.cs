/*
 * Extracts the member name from a lambda expression, checks a name and type against such an
 * expression, and turns text into a value picked by a property's declared type. The class holds no
 * state, so its methods can be called in any order.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Globalization;

namespace InterfaceLibrary.Adapters
{
    public static class ExpressionAdapter
    {
        /// <summary>
        /// For () =&gt; Count this returns "Count". A body that is not a member access throws
        /// ArgumentNullException, for example () =&gt; 5. Unlike the overload below, a Convert
        /// wrapper is not removed, so an int Count passed as Expression&lt;Func&lt;object&gt;&gt;
        /// also throws.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
                throw new ArgumentNullException("MemberExpression");

            if (memberExpression.Member == null)
                throw new ArgumentNullException("Member");

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// For x =&gt; x.Name this returns "Name"; a value-type member is reached through its boxing.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;

            MemberExpression memberExpression = body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentNullException("MemberExpression");

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// True only when the name matches and paramType is exactly T; a base type fails. For an
        /// int property Count, IsExact("Count", typeof(object), () =&gt; Count) is false.
        /// </summary>
        public static bool IsExact<T>(string paramName, Type paramType, Expression<Func<T>> propertyExpression)
        {
            if (paramName == GetPropertyName(propertyExpression) && paramType == typeof(T))
                return true;
            else
                return false;
        }




        public static bool TryParse(PropertyInfo property, string inputValue, out object resultValue)
        {
            bool isCorrect = false;
            resultValue = null;

            // The switch keys on FullName, so Nullable<int> and enum properties fall to default
            // and return false.
            string type = property.PropertyType.FullName;

            double doubleResult;
            bool boolResult, result;

            switch (type)
            {
                case "System.Int16":
                case "System.Int32":
                case "System.Double":
                case "System.Decimal":
                    // All four numeric types are parsed as double, so resultValue is a boxed
                    // double even for an Int32 property. The current culture decides the decimal
                    // separator.
                    result = double.TryParse(inputValue, NumberStyles.Any, CultureInfo.CurrentCulture, out doubleResult);
                    if (result)
                    {
                        resultValue = doubleResult;
                        isCorrect = true;
                    }
                    break;
                case "System.String":
                    resultValue = inputValue.ToString();
                    isCorrect = true;
                    break;
                case "System.Boolean":
                    result = Boolean.TryParse(inputValue, out boolResult);
                    if (result)
                    {
                        resultValue = boolResult;
                        isCorrect = true;
                    }
                    break;
                default:
                    break;
            }
            return isCorrect;
        }
    }



}

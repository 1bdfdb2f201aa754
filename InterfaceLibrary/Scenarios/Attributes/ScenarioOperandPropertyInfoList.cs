/*
 * Marks the property holding the collection that ScenarioCondition.Evaluate searches for named
 * connection values.
 */
using System;

namespace InterfaceLibrary.Scenarios.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false, Inherited=true)]
    public class ScenarioOperandPropertyInfoList : System.Attribute
    {
        public ScenarioOperandPropertyInfoList()
        {
        }
    }

}

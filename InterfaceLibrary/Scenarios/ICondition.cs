using InterfaceLibrary.Enum;
using InterfaceLibrary.Objects;

namespace InterfaceLibrary.Scenarios
{
    /// <summary>
    /// Интерфейс описывающий класс, который содержит условия.
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// Оператор сравнения.
        /// </summary>
        BoolOperator BoolOperator { get; set; }
        /// <summary>
        /// Операнд.
        /// </summary>
        INamedObject Operand { get; set; }
        /// <summary>
        /// Имя свойства операнда.
        /// </summary>
        string OperandPropertyName { get; set; }
        /// <summary>
        /// Оператор при сравнении.
        /// </summary>
        BoolCompareOperator BoolCompareOperator { get; set; }
        /// <summary>
        /// Значение свойства операнда.
        /// </summary>
        object OperandPropertyValue { get; set; }
        /// <summary>
        /// Произвести вычисления.
        /// </summary>
        void Evaluate();
    }
}

using System;

namespace InterfaceLibrary.Enum
{
    /// <summary>
    /// Перечисление описывающее операторы сравнения.
    /// </summary>
    public enum BoolOperator
    {
        /// <summary>
        /// Оператор AND.
        /// </summary>
        And,
        /// <summary>
        /// Оператор OR.
        /// </summary>
        Or
    }
}

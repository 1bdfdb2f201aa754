using System;

namespace InterfaceLibrary.Enum
{
    /// <summary>
    /// Перечисление описывающее операции сравнения.
    /// </summary>
    public enum BoolCompareOperator
    {
        /// <summary>
        /// Операция равенства.
        /// </summary>
        Equal,
        /// <summary>
        /// Операция не равенства.
        /// </summary>
        NotEqual,
        /// <summary>
        /// Операция меньше.
        /// </summary>
        Less = 3,
        /// <summary>
        /// Операция больше.
        /// </summary>
        More,
        /// <summary>
        /// Операция меньше либо равно.
        /// </summary>
        LessOrEqual,
        /// <summary>
        /// Операция больше либо равно.
        /// </summary>
        MoreOrEqual,
        /// <summary>
        /// Операция LIKE.
        /// </summary>
        Like
    }
}

using System;

namespace InterfaceLibrary.Objects
{
    /// <summary>
    /// Интерфейс описывающий объект имеющий идентификатор.
    /// </summary>
    public interface IIdentifiedObject
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        Guid ID { get; set; }
    }
}

using InterfaceLibrary.Collections.Handlers;

namespace InterfaceLibrary.PropertyNotifications.Interface
{
    /// <summary>
    /// Интерфейс описывающий класс оповещающий об 
    /// изменении коллекции.
    /// </summary>
    public interface ICollectionChanging
    {
        /// <summary>
        /// Событие - если происходит изменение значения свойства объекта
        /// который находится в процессе добавления.
        /// </summary>
        event ItemPropertyChangingEventHandler PropertyChanging;
    }
}

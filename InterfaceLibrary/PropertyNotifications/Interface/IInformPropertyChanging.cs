using InterfaceLibrary.Collections.Handlers;

namespace InterfaceLibrary.PropertyNotifications.Interface
{
    /// <summary>
    /// Интерфейс описывающий класс, который оповещает об отправке свойства при попытке его изменить.
    /// </summary>
    public interface IInformPropertyChanging
    {
        /// <summary>
        /// Событие свойство отправляется.
        /// </summary>
        event ItemPropertyChangingEventHandler PropertyChanging;
    }
}

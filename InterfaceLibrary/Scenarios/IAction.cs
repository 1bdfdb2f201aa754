using InterfaceLibrary.Objects;

namespace InterfaceLibrary.Scenarios
{
    /// <summary>
    /// Интерфейс описывающий класс, который содержит действия.
    /// </summary>
    public interface IAction : INamedObject
    {
        /// <summary>
        /// Выполнить действие.
        /// </summary>
        void Execute();
    }
}

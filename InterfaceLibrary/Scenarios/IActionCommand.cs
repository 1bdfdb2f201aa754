using System.Collections.Generic;
using InterfaceLibrary.Objects;

namespace InterfaceLibrary.Scenarios
{
    /// <summary>
    /// Интерфейс описывающий класс содержащий команду.
    /// </summary>
    public interface IActionCommand : IAction, INamedObject
    {
        /// <summary>
        /// Первый задаваемый параметр.
        /// </summary>
        CommandParameter FirstParameter { get; set; }
        /// <summary>
        /// Второй задаваемый параметр.
        /// </summary>
        CommandParameter SecondParameter { get; set; }
        /// <summary>
        /// Получить список.
        /// </summary>
        /// <returns>Список.</returns>
        List<CommandParameter> GetSelectionList();
    }
}

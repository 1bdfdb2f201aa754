namespace InterfaceLibrary.Objects
{
    /// <summary>
    /// Интерфейс описывающий объект имеющий имя.
    /// </summary>
    public interface INamedObject
    {
        /// <summary>
        /// Имя.
        /// </summary>
        string Name { get; set; }
    }
}

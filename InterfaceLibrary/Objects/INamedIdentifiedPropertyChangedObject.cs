using System.ComponentModel;

namespace InterfaceLibrary.Objects
{
    /// <summary>
    /// A named, identified object that reports its property changes.
    /// </summary>
    public interface INamedIdentifiedPropertyChangedObject : INamedObject, IIdentifiedObject, INotifyPropertyChanged
    {
    }
}

/*
 * Adds a task-returning refresh alongside the connection property's synchronous one.
 */
using InterfaceLibrary.Objects;
using System.Threading.Tasks;

namespace InterfaceLibrary.Connections
{
    public interface IAsyncConnectionProperty : IConnectionProperty
    {
        Task<bool> RefreshValueAsync();
    }
}

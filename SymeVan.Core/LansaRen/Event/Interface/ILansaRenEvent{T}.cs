/*
 * Generic event message: an event name plus Data typed as T.
 */
namespace SymeVan.Core.LansaRen.Event.Interface
{
    public interface ILansaRenEvent<T>
    {
        string Event { get; set; }

        T Data { get;  set; }

        string ToString();
    }
}

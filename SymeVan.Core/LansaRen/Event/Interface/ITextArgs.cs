namespace SymeVan.Core.LansaRen.Event.Interface
{
    /// <summary>
    /// The event and data of a text message, as the message interceptors read them.
    /// </summary>
    public interface ITextArgs
    {
        string @event { get; }

        string data { get; }
    }
}

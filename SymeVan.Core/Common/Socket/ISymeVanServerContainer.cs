namespace SymeVan.Core.Common.Socket
{
    /// <summary>
    /// The server container as the protocols and the start see it.
    /// </summary>
    public interface ISymeVanServerContainer
    {
        bool WithInterceptors { get; }

        void Start();
    }
}

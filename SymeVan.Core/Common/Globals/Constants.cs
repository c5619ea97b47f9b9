/*
 * Holds the byte size of the buffer that ServerContainer peeks into at a new connection's opening
 * bytes.
 */
namespace SymeVan.Core.Common.Globals
{
    public static class Constants
    {
        public const int ProtocolBufferSize = 8192;
    }
}

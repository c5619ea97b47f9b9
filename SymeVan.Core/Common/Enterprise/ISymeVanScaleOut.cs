/*
 * A scale-out contract. Publish hands on a message with its direction and origin, and Server is
 * the only origin so far. AutoScale reports whether scaling is automatic.
 */
using System.Threading.Tasks;
using SymeVan.Core.Common.Socket.Event.Interface;
using SymeVan.Core.Utility.MessageQueue.Interceptors;

namespace SymeVan.Core.Common.Enterprise
{
    public interface ISymeVanScaleOut
    {
        bool AutoScale { get; }

        Task Publish(MessageDirection direction, IMessage message, ScaleOutOrigin origin);
    }

    public enum ScaleOutOrigin
    {
        Server
    }
}

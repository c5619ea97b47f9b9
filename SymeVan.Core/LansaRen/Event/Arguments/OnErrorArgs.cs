using System;
namespace SymeVan.Core.LansaRen.Event.Arguments
{
    /// <summary>
    /// Raised when handling a client's message fails.
    /// </summary>
    public class OnErrorArgs : EventArgs
    {
        public OnErrorArgs(string message, Exception exception)
        {
            this.Message = message;
            this.Exception = exception;
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}

using System;
using System.Threading.Tasks;
using SymeVan.Core.LansaRen.Event.Arguments;
using SymeVan.Core.LansaRen.Interface;
using SymeVan.Plugin.Framework;

namespace SymeVan.Core.Utility.MessageQueue.Interceptors
{
    /// <summary>
    /// Hands an error that has no handler to the error interceptors.
    /// </summary>
    public static class ErrorInterceptorsQueue
    {
        public static Task Push(Exception exception)
        {
            return Composable.GetExport<IXBaseServerContainer>().InvokeErrorInterceptorsAsync(null, new OnErrorArgs(exception.Message, exception));
        }
    }
}

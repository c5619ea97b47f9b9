/*
 * Logging at two levels, Verbose and Error, each taking a message template with its values and,
 * optionally, an exception.
 */
using System;

namespace SymeVan.Core.Common.Utility.Logging
{
    public interface IXLogger
    {
        void Verbose(string template, params object[] args);

        void Verbose(Exception exception, string template, params object[] args);

        void Error(string template, params object[] args);

        void Error(Exception exception, string template, params object[] args);
    }
}

/*
 * Every level funnels into the one private Write, which prints a single console line per call, so
 * the four public methods differ only in the level name and whether an exception is passed.
 */
using System;
using System.ComponentModel.Composition;

namespace SymeVan.Core.Common.Utility.Logging
{
    /// <summary>
    /// The server's log, on the console: the template followed by its values.
    /// </summary>
    [Export(typeof(IXLogger))]
    public class XLogger : IXLogger
    {
        public void Verbose(string template, params object[] args)
        {
            this.Write("Verbose", null, template, args);
        }

        public void Verbose(Exception exception, string template, params object[] args)
        {
            this.Write("Verbose", exception, template, args);
        }

        public void Error(string template, params object[] args)
        {
            this.Write("Error", null, template, args);
        }

        public void Error(Exception exception, string template, params object[] args)
        {
            this.Write("Error", exception, template, args);
        }

        private void Write(string level, Exception exception, string template, object[] args)
        {
            // Prints the local time in sortable form, the level in brackets, the template left
            // unfilled, then the values joined by commas, and of an exception only its Message,
            // never its stack trace. For example, Error("Lost {0}", 7) prints "<time> [Error] Lost
            // {0} 7".
            Console.WriteLine("{0:s} [{1}] {2} {3}{4}", DateTime.Now, level, template, string.Join(", ", args), exception == null ? string.Empty : " " + exception.Message);
        }
    }
}

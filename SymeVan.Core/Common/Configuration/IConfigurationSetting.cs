using System;
using System.Collections.Generic;

namespace SymeVan.Core.Common.Configuration
{
    public interface IConfigurationSetting
    {
        Uri Uri { get; }

        ISet<string> Origin { get; }

        /// <summary>
        /// In milliseconds; 0 turns the heartbeat off.
        /// </summary>
        int HeartbeatTimeout { get; }
    }
}

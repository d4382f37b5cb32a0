/*
 * Exposes a publicly readable Current string as an environments service component.
 */
using Unity.Services.Core.Internal;

namespace Unity.Services.Core.Environments.Internal
{
    class Environments : IEnvironments, IServiceComponent
    {
        /// <summary>
        /// Only code in this assembly can assign the value.
        /// </summary>
        public string Current { get; internal set; }
    }
}

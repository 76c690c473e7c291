// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
using System;

namespace c
{
    /// <summary>Raised when the module fails to load; the message names the load stage.</summary>
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
using System;

namespace c
{
    /// <summary>Raised when the clean-up after a failed load fails as well; keeps both exceptions.</summary>
    internal sealed class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; }
    }
}

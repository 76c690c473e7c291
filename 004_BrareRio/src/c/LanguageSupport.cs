// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
using System.Runtime.InteropServices;

namespace c
{
    /// <summary>Module-load state; its first word is the dk handle that holds the current load-stage message.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LanguageSupport
    {
        private dk _message;
    }
}

// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
namespace c
{
    /// <summary>Marks this module: Module1.tf resolves method tokens against the module that holds this type.</summary>
    internal static class ThisModule
    {
    }
}

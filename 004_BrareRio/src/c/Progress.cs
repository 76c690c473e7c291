// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
namespace c
{
    /// <summary>Initialisation stage of a part of the module; Pre until it starts.</summary>
    internal enum Progress
    {
        Pre = 0,
        Started = 1,
        Done = 2,
    }
}

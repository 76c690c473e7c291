// Native glue of the elbenor assembly, written from its callers: forwards to the stand-in for the native code (stubs/NativeFea).
using elbenor.fea;
using elbenor.geo;

internal static partial class Module1
{
    internal static unsafe void ary(AnalysisResults* p) => AnalysisResults.Destroy(p);

    internal static unsafe void are(StructuralUserModel* p) => StructuralUserModel.Destroy(p);

    internal static unsafe void app(Xform* p) => Xform.Destroy(p);

    internal static unsafe void* @new(ulong size) => std.@new.Invoke(size);

    internal static unsafe void delete(void* p, ulong size) => std.delete.Invoke(p, size);
}

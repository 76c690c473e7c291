namespace elbenor.desi.wrapper
{
    /// <summary>Native calls of the wrapper, forwarded to the stand-in for the native design code (stubs/NativeFea).</summary>
    public partial class NominalCurvatureTask
    {
        private static unsafe void NominalCurvatureTask_delete(elbenor.desi.NominalCurvatureTask* p) => elbenor.desi.NominalCurvatureTask.Destroy(p);
        private static unsafe void delete(void* p) => std.delete.Invoke(p);
    }
}

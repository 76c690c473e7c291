namespace elbenor.desi.wrapper
{
    /// <summary>Native calls of the wrapper, forwarded to the stand-in for the native design code (stubs/NativeFea).</summary>
    public partial class DesignElementManager
    {
        private static unsafe void DesignElementManager_delete(elbenor.desi.DesignElementManager* p) => elbenor.desi.DesignElementManager.Destroy(p);
        private static unsafe void delete(void* p) => std.delete.Invoke(p);
        private static unsafe void DesignElementManager_transferResults(elbenor.desi.DesignElementManager* p) => elbenor.desi.DesignElementManager.TransferResults(p);
        private static unsafe void DesignElementManager_storeDesignElementsToCdb(elbenor.desi.DesignElementManager* p, int cdb_index_out) => elbenor.desi.DesignElementManager.StoreDesignElementsToCdb(p, cdb_index_out);
    }
}

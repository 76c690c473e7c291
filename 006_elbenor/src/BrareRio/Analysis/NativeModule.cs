// Native glue of the elbenor.006 assembly, written from its callers: forwards to the stand-in for the native code (stubs/NativeFea).
namespace BrareRio.Analysis
{
    /// <summary>
    /// Static forwarders: each member passes its arguments unchanged to a static of
    /// elbenor.cdb.RVTMaterialInterface or of std and returns that call's result. Nothing is
    /// checked or converted here.
    /// </summary>
    internal static class NativeModule
    {
        internal static void PrepareDatabase(int cdb_index) => elbenor.cdb.RVTMaterialInterface.PrepareDatabase(cdb_index);
        internal static unsafe void* @new(ulong size) => std.@new.Invoke(size);
        internal static unsafe void delete(void* p, ulong size) => std.delete.Invoke(p, size);
        /// <summary>
        /// Takes the memory p and a database index and returns the native result. Each Create*
        /// member below takes a pointer of this type as p.
        /// </summary>
        internal static unsafe elbenor.cdb.RVTMaterialInterface* ConstructMaterialInterface(elbenor.cdb.RVTMaterialInterface* p, int cdb_index) => elbenor.cdb.RVTMaterialInterface.Construct(p, cdb_index);
        /// <summary>
        /// Each Create* member passes nr and its doubles in the order given. Where a material kind
        /// is needed, it comes as an enum nested in RVTMaterialInterface.
        /// </summary>
        internal static unsafe void CreateDefaultMaterial(elbenor.cdb.RVTMaterialInterface* p, int nr, double Emod, double Gmod, double mue, double gam, double alfa) => elbenor.cdb.RVTMaterialInterface.CreateDefaultMaterial(p, nr, Emod, Gmod, mue, gam, alfa);
        internal static unsafe void CreateConcrete(elbenor.cdb.RVTMaterialInterface* p, int nr, double fck) => elbenor.cdb.RVTMaterialInterface.CreateConcrete(p, nr, fck);
        internal static unsafe void CreateSteel(elbenor.cdb.RVTMaterialInterface* p, int nr, elbenor.cdb.RVTMaterialInterface.SteelType type, double fy, double ft) => elbenor.cdb.RVTMaterialInterface.CreateSteel(p, nr, type, fy, ft);
        internal static unsafe void CreateAluminium(elbenor.cdb.RVTMaterialInterface* p, int nr, elbenor.cdb.RVTMaterialInterface.AluminiumType type, double fy, double ft) => elbenor.cdb.RVTMaterialInterface.CreateAluminium(p, nr, type, fy, ft);
        internal static unsafe void CreateWood(elbenor.cdb.RVTMaterialInterface* p, int nr, elbenor.cdb.RVTMaterialInterface.WoodType type, double fmk, double weight) => elbenor.cdb.RVTMaterialInterface.CreateWood(p, nr, type, fmk, weight);
    }
}

/*
 * Wraps a native material-interface object bound to one database index and forwards requests to
 * create generic, concrete, steel, aluminium and wood materials to the native module. The
 * constructor prepares the database, allocates 4 bytes and builds the native object in that
 * memory. ReleaseMaterial frees the object and clears the pointer, so every create method does
 * nothing once the object is released or if allocation returned null. The managed enums are cast
 * to the native enum types by numeric value, so each member's position decides the value the
 * native side receives.
 */
namespace BrareRio.Analysis
{
    public class CdbMaterialInterface : System.IDisposable
    {
        private int m_cdb_index;
        /// <summary>
        /// The native object this wrapper owns; it is null after release or when allocation failed,
        /// and each create method checks for that before forwarding.
        /// </summary>
        private unsafe elbenor.cdb.RVTMaterialInterface* m_cdb_material;

        public unsafe CdbMaterialInterface(int cdb_index)
        {
            this.m_cdb_index = cdb_index;
            // The database for this index is prepared before the native object is constructed
            // against it.
            NativeModule.PrepareDatabase(cdb_index);
            // This size must stay the same as the size passed to delete, both in the failure path
            // below and in ReleaseMaterial.
            elbenor.cdb.RVTMaterialInterface* obj = (elbenor.cdb.RVTMaterialInterface*)NativeModule.@new(4UL);
            // This flag is set only after construction returns, so if ConstructMaterialInterface
            // throws, the finally block frees the raw allocation.
            bool constructed = false;
            elbenor.cdb.RVTMaterialInterface* material;
            try
            {
                if (obj != null)
                {
                    material = NativeModule.ConstructMaterialInterface(obj, cdb_index);
                }
                else
                {
                    // A null allocation leaves the wrapper inert, and all later calls return
                    // early.
                    material = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    NativeModule.delete(obj, 4UL);
            }
            this.m_cdb_material = material;
        }

        private void Destroy() => this.ReleaseMaterial();

        private unsafe void ReleaseMaterial()
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            // The field is cleared before the delete, so a second release sees null and returns
            // instead of freeing the memory twice.
            this.m_cdb_material = null;
            NativeModule.delete(cdbMaterial, 4UL);
        }

        public unsafe void createDefaultMaterial(
          int nr,
          double Emod,
          double Gmod,
          double mue,
          double gam,
          double alfa)
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            NativeModule.CreateDefaultMaterial(cdbMaterial, nr, Emod, Gmod, mue, gam, alfa);
        }

        public unsafe void createConcrete(int nr, double fck)
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            NativeModule.CreateConcrete(cdbMaterial, nr, fck);
        }

        public unsafe void createSteel(int nr, CdbMaterialInterface.SteelType type, double fy, double ft)
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            // The enum is converted by value, for example StructuralSteel (2) becomes native value
            // 2.
            NativeModule.CreateSteel(cdbMaterial, nr, (elbenor.cdb.RVTMaterialInterface.SteelType)type, fy, ft);
        }

        public unsafe void createAluminium(int nr, CdbMaterialInterface.AluminiumType type, double fy, double ft)
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            NativeModule.CreateAluminium(cdbMaterial, nr, (elbenor.cdb.RVTMaterialInterface.AluminiumType)type, fy, ft);
        }

        public unsafe void createWood(int nr, CdbMaterialInterface.WoodType type, double fmk, double weight)
        {
            elbenor.cdb.RVTMaterialInterface* cdbMaterial = this.m_cdb_material;
            if (cdbMaterial == null)
                return;
            NativeModule.CreateWood(cdbMaterial, nr, (elbenor.cdb.RVTMaterialInterface.WoodType)type, fmk, weight);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(
          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // The native memory is not a managed object, so it is released whether or not
            // disposing is true.
            if (disposing)
            {
                this.ReleaseMaterial();
            }
            else
            {
                this.ReleaseMaterial();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The native object has already been freed, so the GC can skip finalization for this
            // object.
            System.GC.SuppressFinalize(this);
        }

        public enum AluminiumType
        {
            AluminiumPlates,
            GeneralAluminium,
            CastAluminium,
        }

        public enum SteelType
        {
            ReinforcingSteel,
            PrestressingSteel,
            StructuralSteel,
        }

        public enum WoodType
        {
            SolidSoftWood,
            GluedLaminatedTimber,
            SolidHardWood,
            Plywood,
            OSBBoards,
            ParticleBoards,
            FibreBoards,
        }
    }
}

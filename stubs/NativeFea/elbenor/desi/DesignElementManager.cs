// Stand-in for the native elbenor::desi::DesignElementManager: not the maker's code, written from the wrapper's calls.
using System.Runtime.InteropServices;
using elbenor.fea;

namespace elbenor.desi
{
    /// <summary>Manages the design elements of the database it was made for.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DesignElementManager
    {
        public int cdb_index;

        public static unsafe DesignElementManager* Create(DesignElementManager* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Destroy(DesignElementManager* p)
        {
            p->cdb_index = 0;
        }

        /// <summary>The stand-in keeps no design results of its own, so there is nothing to transfer.</summary>
        public static unsafe void TransferResults(DesignElementManager* p)
        {
        }

        /// <summary>Copies every design element record into the database cdb_index_out.</summary>
        public static unsafe void StoreDesignElementsToCdb(DesignElementManager* p, int cdb_index_out)
        {
            foreach (int id in CdbRecords.Keys(p->cdb_index, FeaKeys.DesignElement))
                CdbRecords.PutAll(cdb_index_out, FeaKeys.DesignElement, id, CdbRecords.GetAll(p->cdb_index, FeaKeys.DesignElement, id));
        }
    }
}

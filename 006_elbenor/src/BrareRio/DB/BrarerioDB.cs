/*
 * Opens a file-based database that sits next to a Revit project, using the project path with the
 * extension .sdb, and exposes it through ICdb. Instances are tracked in a static dictionary keyed
 * by the document's hash code. Close shuts the database if it is open and reports any failure
 * through an assertion instead of propagating it. It then drops the dictionary entry for a nonzero
 * hash. Dispose, Destroy, ReleaseNative and ReleaseInstance all end in Close.
 */
namespace BrareRio.DB
{
    public sealed partial class BrarerioDB : System.IDisposable
    {
        private int m_document_hash;
        private ICdb m_cdb;
        private static System.Collections.Generic.Dictionary<int, BrarerioDB> _active_dbs;

        private void Destroy()
        {
            this.Close();
        }

        private void ReleaseNative()
        {
            this.Close();
        }

        public static void ReleaseInstance(Autodesk.Revit.DB.Document document)
        {
            if (BrarerioDB._active_dbs == null)
                return;
            // The key is the same hash code that the constructor stores in m_document_hash.
            int hashCode = document.GetHashCode();
            if (!BrarerioDB._active_dbs.ContainsKey(hashCode))
                return;
            // Close removes the dictionary entry itself, so the document has no registered
            // database after this call.
            BrarerioDB._active_dbs[hashCode]?.Close();
        }

        public int Index => this.m_cdb.getIndex();

        public ICdb Work => this.m_cdb;

        private BrarerioDB(Autodesk.Revit.DB.Document document)
        {
            this.m_document_hash = 0;
            ICdb icdb;
            this.m_cdb = null;
            this.m_document_hash = document.GetHashCode();
            string str1 = BrareRio.Application.Instance.MainSystemPathName(document);
            if (string.IsNullOrEmpty(str1))
                throw new System.Exception("Revit Project file name not found.");
            // For example, Tower.rvt becomes Tower.sdb in the same folder.
            string str2 = System.IO.Path.ChangeExtension(str1, ".sdb");
            FileCdb fileCdb = new FileCdb();
            icdb = (ICdb)fileCdb;
            // m_cdb is assigned before open, so after a failed open that throws, the field still
            // holds the unopened FileCdb.
            this.m_cdb = icdb;
            // Any nonzero result from open counts as failure.
            if (((ICdb)fileCdb).open(str2) != 0)
                throw new System.Exception("Failed to open BrareRio database.");
        }

        private void Close()
        {
            int document_hash;
            try
            {
                if (this.m_cdb != null && this.m_cdb.isOpen())
                    this.m_cdb.close();
            }
            catch (System.Exception ex)
            {
                string assertion = ex.ToString();
                BrareRio.Debug.rvt_assert(false, "Exception in closing BrarerioDB: " + assertion);
            }
            finally
            {
                // The hash is read in finally so the entry is removed even when close threw.
                document_hash = this.m_document_hash;
                if (document_hash != 0)
                    BrarerioDB._active_dbs.Remove(document_hash);
                // 0 serves as the marker for nothing registered, so repeated Close calls skip the
                // dictionary.
                this.m_document_hash = 0;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                this.Close();
            }
            else
            {
                this.Close();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        static BrarerioDB()
        {
        }
    }
}

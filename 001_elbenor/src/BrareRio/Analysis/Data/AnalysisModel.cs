/*
 * AnalysisModel owns three native objects (a structural user model, a transformation and analysis
 * results) alongside two managed readers and an index, and hands them out through getters.
 * Disposal releases the native objects in a fixed order: results, then user model, then
 * transformation. Each is passed to its own Module1 call and then to Module1.delete, and its field
 * is set to null. Both branches of Dispose(bool) run the same release.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using elbenor.fea;
using elbenor.geo;

namespace BrareRio.Analysis.Data
{
    public partial class AnalysisModel : IDisposable
    {
        private AnalysisResultReader _resultReader = null;
        private AnalysisDataReader _dataReader = null;

        private int _cdb_index = 0;
        /// <summary>
        /// Null means the object was never set or has already been released.
        /// </summary>
        unsafe private StructuralUserModel* _pStructuralUserModel = null;
        unsafe private Xform* _pTransformation = null;
        unsafe private AnalysisResults* _pAnalysisResults = null;

        private void DisposeMembers()
        {
            DontCheckDisposedMembers();
        }

        /// <summary>
        /// Nulling each field after release makes a repeated call skip that member. The Data and
        /// Result readers are not touched here.
        /// </summary>
        unsafe private void DontCheckDisposedMembers()
        {
            if (_pAnalysisResults != null)
            {
                AnalysisResults* pAr = _pAnalysisResults;
                Module1.ary(pAr);
                Module1.delete(pAr, 144);
                _pAnalysisResults = null;
            }
            if (_pStructuralUserModel != null)
            {
                StructuralUserModel* pStrModel = _pStructuralUserModel;
                Module1.are(pStrModel);
                Module1.delete(pStrModel, 8);
                _pStructuralUserModel = null;
            }
            if (_pTransformation != null)
            {
                Xform* pTrafo = _pTransformation;
                Module1.app(pTrafo);
                Module1.delete(pTrafo, 128);
                _pTransformation = null;
            }
        }

        public AnalysisDataReader Data
        {
            get { return _dataReader; }
            private set { _dataReader = value; }
        }

        public AnalysisResultReader Result
        {
            get { return _resultReader; }
            private set { _resultReader = value; }
        }

        /// <summary>
        /// After Dispose these return null, but a pointer a caller fetched earlier still refers to
        /// the released object.
        /// </summary>
        unsafe public StructuralUserModel* GetStructuralUserModel() { return _pStructuralUserModel; }
        unsafe public Xform* GetTransformation() { return _pTransformation; }
        unsafe public AnalysisResults* GetAnalysisResults() { return _pAnalysisResults; }

        public int CdbIndex { get { return _cdb_index; } private set { _cdb_index = value; } }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool dispose)
        {
            if (dispose) {
                DontCheckDisposedMembers();
            }
            else
            {
                DontCheckDisposedMembers();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The values are not contiguous (0, 2, 4), so stored or compared values must use these
        /// names rather than assume neighbouring numbers exist.
        /// </summary>
        public enum MemberType
        {
            Undefined = 0,
            Beam = 2,
            Column = 4,
        }
    }

}

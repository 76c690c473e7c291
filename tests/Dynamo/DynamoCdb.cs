using System;
using System.IO;
using elbenor.fea;
using NativeCdb;

namespace BrareRio.Tests.Dynamo
{
    /// <summary>
    /// A CDB file the test writes through the CDB stand-in and closes again, so that the nodes open
    /// it by its path as they do in Dynamo.
    /// </summary>
    public sealed class DynamoCdb : IDisposable
    {
        public readonly string Path;
        private readonly string _folder;

        public unsafe DynamoCdb(Action<int> fill)
        {
            _folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dynamo_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            Path = System.IO.Path.Combine(_folder, "model.cdb");
            int index;
            fixed (char* p = Path)
            {
                var name = new std.bl { _Ptr = p };
                index = CdbLibrary.elbenor_cdb_init_wstring(&name, 0);
            }
            fill(index);
            CdbLibrary.elbenor_cdb_close(index);
        }

        public static void Rows<T>(int cdb, int kwh, int kwl, params T[] rows) where T : unmanaged
        {
            CdbRecords.WriteRows(cdb, kwh, kwl, rows);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}

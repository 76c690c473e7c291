/*
 * Creates a uniquely named CDB file in the temp folder and keeps the index returned by
 * elbenor_cdb_init_wstring. Its helpers write load case and support force rows through CdbRecords
 * under that index. Dispose closes the index and then deletes the file.
 */
using System;
using System.IO;
using elbenor.fea;
using NativeCdb;

namespace BrareRio.Tests.Elbenor
{
    /// <summary>A fresh CDB file in the temp folder, opened through the CDB stand-in.</summary>
    public sealed class CdbFixture : IDisposable
    {
        public readonly string Path;
        public readonly int Index;

        public unsafe CdbFixture()
        {
            // A GUID in N format gives each fixture its own file, so tests do not share one.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "elbenor_" + Guid.NewGuid().ToString("N") + ".cdb");
            // The string is pinned so that the native wide-string struct can point at its
            // characters. The pointer is only valid inside this block.
            fixed (char* p = Path)
            {
                var name = new std.bl { _Ptr = p };
                Index = CdbLibrary.elbenor_cdb_init_wstring(&name, 0);
            }
        }

        public unsafe void LoadCase(int id, string title, double deadLoad, params (int id, double factor)[] parts)
        {
            // partCount tells readers how many part slots are used. A case given parts reads back
            // as a combination.
            var r = new LoadCaseRecord { id = id, factorDeadLoad = deadLoad, partCount = parts.Length, Title = title };
            for (int i = 0; i < parts.Length; i++)
            {
                r.partIds[i] = parts[i].id;
                r.partFactors[i] = parts[i].factor;
            }
            CdbRecords.WriteRows(Index, FeaKeys.LoadCase, id, new[] { r });
        }

        /// <summary>
        /// Rows not given an xi get 0.
        /// </summary>
        public static SupportForceRecord Support(int kind, int evaluation, string guid, double x, double y, double z, double pz, double xi = 0.0)
        {
            return new SupportForceRecord { kind = kind, evaluation = evaluation, x = x, y = y, z = z, pz = pz, xi = xi, Guid = guid };
        }

        public void SupportForces(int loadCase, params SupportForceRecord[] rows)
        {
            CdbRecords.WriteRows(Index, FeaKeys.SupportForces, loadCase, rows);
        }

        public void Dispose()
        {
            CdbLibrary.elbenor_cdb_close(Index);
            // An IOException on delete, for example a file still in use, is swallowed, and the
            // temp file then stays behind.
            try { File.Delete(Path); } catch (IOException) { }
        }
    }
}

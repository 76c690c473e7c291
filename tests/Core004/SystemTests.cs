/*
 * Tests BrarerioSystem, which reads the system record under kwh 10, kwl 0 of a CDB and throws
 * ArgumentException when there is none. WriteSystemRecord lays that record out byte by byte. The
 * tests then check the name, divisor and gravity read from it, and the converters it makes, which
 * map Revit's downward vector onto the gravity axis of the system.
 */
using System;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using BrareRio.DB;
using Xunit;

namespace BrareRio.Tests.Core004
{
    public class SystemTests
    {
        /// <summary>
        /// The record holds the type as an int at offset 0 and the title as UTF-16 from offset 4,
        /// taking 2 * TitleChars bytes; the divisor and gravity axis follow as ints. "Tower" fills
        /// bytes 4 to 13, and the rest of the title stays zero.
        /// </summary>
        private static unsafe void WriteSystemRecord(ICdb cdb, int type, string title, int divisor, int gravityAxis)
        {
            byte[] record = new byte[BrarerioSystem.RecordSize];
            BitConverter.GetBytes(type).CopyTo(record, 0);
            Encoding.Unicode.GetBytes(title).CopyTo(record, 4);
            BitConverter.GetBytes(divisor).CopyTo(record, 4 + 2 * BrarerioSystem.TitleChars);
            BitConverter.GetBytes(gravityAxis).CopyTo(record, 8 + 2 * BrarerioSystem.TitleChars);
            fixed (byte* p = record)
                Assert.Equal(CdbError.NONE, cdb.write(10, 0, p, (ulong)record.Length, CdbReadWriteMode.kNew));
        }

        [Fact]
        public void TheSystemIsReadFromTheCdbAndConvertsRevitDownToItsGravity()
        {
            string path = Path.Combine(Path.GetTempPath(), "core004_" + Guid.NewGuid().ToString("N") + ".cdb");
            try
            {
                using (FileCdb cdb = new FileCdb())
                {
                    Assert.Equal(CdbError.NONE, cdb.open(path));
                    Assert.Throws<ArgumentException>(() => new BrarerioSystem(cdb));

                    WriteSystemRecord(cdb, (int)BrarerioSystem.SystemTypeEnum.General3D, "Tower", 1000, 1);
                    var system = new BrarerioSystem(cdb);
                    Assert.Equal("Tower", system.SystemName);
                    Assert.Equal(1000, system.GroupDivisor);
                    // With gravity axis 1 the system's gravity points along +Z, and the converter
                    // maps Revit's (0, 0, -1) onto +Z.
                    Assert.True(system.GravityDirection.IsAlmostEqualTo(XYZ.BasisZ));

                    ISystemConverter conv = system.CreateSystemConverter(null, CoordinateSystemType.Internal);
                    Assert.True(conv.toCdbVec(new XYZ(0, 0, -1)).IsAlmostEqualTo(XYZ.BasisZ));
                    XYZ p = new XYZ(1, 2, 3);
                    // Positions survive a round trip through a converter made with no transform
                    // source and internal coordinates.
                    Assert.True(conv.fromCdbPos(conv.toCdbPos(p)).IsAlmostEqualTo(p));

                    // Writing with kNew again under 10/0 replaces the first record. The new system
                    // therefore reads as a plane frame, whose gravity axis 0 is expected to put
                    // Revit's down on +Y.
                    WriteSystemRecord(cdb, (int)BrarerioSystem.SystemTypeEnum.PlaneFrame, "Frame", 1000, 0);
                    conv = new BrarerioSystem(cdb).CreateSystemConverter(null, CoordinateSystemType.Internal);
                    Assert.True(conv.toCdbVec(new XYZ(0, 0, -1)).IsAlmostEqualTo(XYZ.BasisY));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

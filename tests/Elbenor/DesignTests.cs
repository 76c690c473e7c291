using System;
using System.Collections.Generic;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Elbenor
{
    public class DesignTests
    {
        [Fact]
        public unsafe void DesignElementIsCreatedAndRead()
        {
            using (var cdb = new CdbFixture())
            {
                var stored = new elbenor.desi.DesignElement { id = 7, section_id = 2, Guid = "column-7" };
                elbenor.desi.DesignElement.Store(&stored, cdb.Index);

                var native = (elbenor.desi.DesignElement*)std.@new.Invoke((ulong)sizeof(elbenor.desi.DesignElement));
                try
                {
                    Assert.True(elbenor.desi.DesignElement.Read(native, cdb.Index, 7));
                    using (var element = new elbenor.desi.wrapper.DesignElement(native))
                        Assert.Equal(7, element.Id());
                }
                finally
                {
                    std.delete.Invoke(native);
                }
                Assert.Throws<ArgumentNullException>(() => new elbenor.desi.wrapper.DesignElement(null));
            }
        }

        [Fact]
        public void MaterialsAreWrittenToTheCdbAndReadBackAsTheirKind()
        {
            using (var cdb = new CdbFixture())
            {
                using (var materials = new CdbMaterialInterface(cdb.Index))
                {
                    materials.createConcrete(5, 30.0);
                    materials.createSteel(6, CdbMaterialInterface.SteelType.StructuralSteel, 235.0, 360.0);
                }

                MaterialDictionary all = MaterialDictionary.CreateFromCdb(cdb.Index);
                Assert.Equal(new[] { 5, 6 }, all.Keys);
                var concrete = Assert.IsType<MaterialConcrete>(all[5]);
                Assert.Equal(32837.0, concrete.E, 0);
                Assert.Equal(2.90, concrete.ftm, 2);
                Assert.Equal(210000.0, Assert.IsType<MaterialSteel>(all[6]).E);
                using (var reader = new BrareRio.Analysis.Data.MaterialReader(cdb.Index))
                    Assert.Null(reader.ReadMaterial(7));
            }
        }

        [Fact]
        public void CrossSectionsAreReadFromTheCdbAndDeletedOneByOne()
        {
            using (var cdb = new CdbFixture())
            {
                CdbRecords.WriteRows(cdb.Index, FeaKeys.CrossSection, 4, new[] { new CrossSectionRecord { id = 4, id_material = 1, A = 0.12, Iy = 0.0036, ymin = -0.15, ymax = 0.15, Designation = "30/40" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.CrossSection, 5, new[] { new CrossSectionRecord { id = 5, id_material = 2, A = 0.09 } });

                CrossSectionDictionary sections = CrossSectionDictionary.CreateFromCdb(cdb.Index);
                Assert.Equal(new[] { 4, 5 }, sections.Keys);
                Assert.Equal("30/40", sections[4].Designation);
                Assert.Equal(1, sections[4].IdMaterial);
                Assert.Equal(0.12, sections[4].Physics.A);
                Assert.Equal(0.3, sections[4].BoundingBox.YMax - sections[4].BoundingBox.YMin, 9);

                using (var writer = new BrareRio.Analysis.Data.CrossSectionWriter(cdb.Index))
                    writer.DeleteSectionCdb(4);

                using (var reader = new BrareRio.Analysis.Data.CrossSectionReader(cdb.Index))
                {
                    Assert.Equal(new List<int> { 5 }, reader.GetSectionIds());
                    Assert.Null(reader.ReadSection(4));
                }
            }
        }
    }
}

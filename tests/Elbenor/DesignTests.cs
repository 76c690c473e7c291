/*
 * Stores a design element with its sections and associated member guids in a fresh CDB and reads
 * it back two ways. The first way is the native Read into memory taken from std.new and wrapped;
 * the second is AnalysisModel.Data. The raw buffer is released in finally whatever the assertions
 * do, after the wrapper has been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
                var stored = new elbenor.desi.DesignElement { id = 7, section_id = 2, length = 3.5, Guid = "column-7", Title = "C7" };
                // Store takes the element's address, hence the unsafe method.
                elbenor.desi.DesignElement.Store(&stored, cdb.Index);
                // Sections and member guids are stored under the element id 7, which links them to
                // it.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.DesignSections, 7, new[] { new DesignSectionRecord { xi = 0.0 }, new DesignSectionRecord { xi = 1.0, z = 3.5 } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.DesignMembers, 7, new[] { new GuidRecord { Guid = "column-7a" }, new GuidRecord { Guid = "column-7b" } });

                // Raw memory of the struct's size is taken for Read to fill, and must be returned
                // with std.delete.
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
                // The wrapper rejects a null pointer when it is constructed.
                Assert.Throws<ArgumentNullException>(() => new elbenor.desi.wrapper.DesignElement(null));

                using (var model = new AnalysisModel(cdb.Index))
                {
                    var element = Assert.Single(model.Data.GetDesignElements());
                    Assert.Equal(7, element.Id);
                    Assert.Equal("C7", element.Title);
                    Assert.Equal(2, element.SectionId);
                    Assert.Equal(new[] { "column-7a", "column-7b" }, element.AssociatedMembers);
                    // The last section is the one at xi 1.0 with z 3.5.
                    Assert.Equal(3.5, element.Sections.Last().Position.Z);
                }
            }
        }
    }
}

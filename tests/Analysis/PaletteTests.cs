/*
 * Tests the palette's view models. StructuralElementViewModelBase.Create reads the stored analysis
 * properties of the selected elements. Where all elements agree, it shows the shared value; where
 * they differ, it shows a VariousValue marker; for a selection of mixed kinds it gives null.
 * update writes the edited values back into each element's own properties. Elements are set up by
 * storing property objects through a PropertyManager inside a transaction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 21 (the palette's view models).</summary>
    public class PaletteTests
    {
        /// <summary>
        /// Adds a floor whose area properties carry the given thickness, name and hinge condition
        /// on its one edge "edge-1". Primary group 3 and mesh density 0.5 are the same for every
        /// slab, so they come out as shared values.
        /// </summary>
        private static Floor Slab(Document doc, PropertyManager pm, double thickness, string name, int hinge)
        {
            var floor = new Floor();
            doc.AddElement(floor);
            var props = new ESAreaProperties { Thickness = thickness, Name = name, PrimaryGroup = 3, MeshDensity = 0.5 };
            props.edges.Add("edge-1", new ESAreaEdgeProperties { HingeCondition = hinge });
            Store(doc, pm, floor, props);
            return floor;
        }

        private static void Store(Document doc, PropertyManager pm, Element e, ESProperties props)
        {
            // Properties are stored inside a started and committed transaction, as Revit requires
            // for any change to a document.
            using (var t = new Transaction(doc, "store"))
            {
                t.Start();
                pm.StoreProperties(e, props);
                t.Commit();
            }
        }

        [Fact]
        public void ThePaletteViewModelIsFilledFromTheSelectedSlabs()
        {
            var doc = new Document();
            var pm = new PropertyManager(doc);
            Floor a = Slab(doc, pm, 0.25, "S1", 7);
            Floor b = Slab(doc, pm, 0.30, "S1", 0);

            // With one slab every value is that slab's own; its edge's hinge condition 7 appears
            // as combo index 1.
            var one = Assert.IsType<StructuralAreaViewModel>(StructuralElementViewModelBase.Create(doc, new[] { a.Id }));
            Assert.Equal(0.25, one.Thickness);
            Assert.Equal("S1", one.Name);
            Assert.Equal(1, one.edges["edge-1"].ComboSelectedIndex); // hinged

            var both = Assert.IsType<StructuralAreaViewModel>(StructuralElementViewModelBase.Create(doc, new[] { a.Id, b.Id }));
            Assert.Equal(new[] { a.Id, b.Id }, both.Elements);
            // Thicknesses 0.25 and 0.30 differ, so the combined view model shows DoubleVaries.
            // Name, primary group and mesh density agree and keep their values.
            Assert.Equal(VariousValue.DoubleVaries, both.Thickness);
            Assert.Equal("S1", both.Name);
            Assert.Equal(3, both.PrimaryGroup);
            Assert.Equal(0.5, both.MeshDensity);
        }

        [Fact]
        public void EditedValuesAreWrittenBackButVaryingOnesAreKept()
        {
            var doc = new Document();
            var pm = new PropertyManager(doc);
            Floor a = Slab(doc, pm, 0.25, "S1", 7);
            Floor b = Slab(doc, pm, 0.30, "S1", 0);
            var vm = (StructuralAreaViewModel)StructuralElementViewModelBase.Create(doc, new[] { a.Id, b.Id });
            // Only Name is edited; Thickness still holds DoubleVaries.
            vm.Name = "S2";

            foreach (Element e in new Element[] { a, b })
            {
                var props = (ESAreaProperties)pm.getProperties(e);
                // update is applied to each slab's own properties in turn. The varying thickness
                // leaves each slab at its value (0.25 and 0.30), while the edited name reaches
                // both.
                vm.update(props);
                Store(doc, pm, e, props);
            }
            var pa = (ESAreaProperties)pm.getProperties(a);
            var pb = (ESAreaProperties)pm.getProperties(b);
            Assert.Equal("S2", pa.Name);
            Assert.Equal("S2", pb.Name);
            Assert.Equal(0.25, pa.Thickness);
            Assert.Equal(0.30, pb.Thickness);
        }

        [Fact]
        public void AMixedSelectionHasNoViewModelAndALineCollectsItsReleases()
        {
            var doc = new Document();
            var pm = new PropertyManager(doc);
            Floor slab = Slab(doc, pm, 0.25, "S1", 0);
            var beam = new FamilyInstance { StructuralType = StructuralType.Beam };
            doc.AddElement(beam);
            var line = new ESLineProperties { EffectiveWidth = 1.2 };
            line.releaseAtStart.releaseCondition = 120;
            Store(doc, pm, beam, line);
            var beam2 = new FamilyInstance { StructuralType = StructuralType.Beam };
            doc.AddElement(beam2);

            // A slab selected together with a beam gives no view model.
            Assert.Null(StructuralElementViewModelBase.Create(doc, new[] { slab.Id, beam.Id }));

            var lvm = Assert.IsType<StructuralLineViewModel>(StructuralElementViewModelBase.Create(doc, new[] { beam.Id }));
            Assert.Equal(120, lvm.releaseAtStart.ReleaseCondition);
            Assert.Equal(1.2, lvm.EffectiveWidth);
            // the second beam has the defaults: its start release differs
            lvm = (StructuralLineViewModel)StructuralElementViewModelBase.Create(doc, new[] { beam.Id, beam2.Id });
            Assert.Equal(VariousValue.ComboVaries, lvm.releaseAtStart.ReleaseCondition);
            Assert.Equal(0, lvm.releaseAtEnd.ReleaseCondition);
        }
    }
}

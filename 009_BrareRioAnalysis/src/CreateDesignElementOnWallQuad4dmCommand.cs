/*
 * Builds one vertical design element for each wall in the active view that has an analytical
 * surface, then writes them all to a text data file next to the main system file. Each wall's
 * analytical bounding box is measured in a local frame whose X axis points world up. That gives a
 * base point, a top point, a section depth along the wall and the wall thickness. The records are
 * written twice: first as rectangular cross sections in an AQUA block, then as design lines in a
 * DECREATOR block that refer to those sections by the same number. A comparer that matches floors
 * by element id is also defined here.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.Geometry;
using BrareRio.Analysis.Export;
using System.Diagnostics;


namespace BrareRio.Analysis
{
    /// <summary>
    /// Two floors are equal when they are the same object or carry the same element id integer; two
    /// nulls are equal, a single null is not.
    /// </summary>
    public class FloorEqualityComparer : IEqualityComparer<Floor>
    {
        public bool Equals(Floor a, Floor b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }
            if (a.Id.IntegerValue != b.Id.IntegerValue)
            {
                return false;
            }
            return true;
        }

        public int GetHashCode(Floor obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    [TransactionAttribute(TransactionMode.Manual)]
    public class CreateDesignElementsOnWalls : AnalysisCommand
    {
        /// <summary>
        /// Per-wall record filled in the wall loop and read by both export blocks; lengths and
        /// points stay in Revit internal feet until they are written, and Id doubles as the
        /// cross-section number.
        /// </summary>
        public class DesignElementData
        {
            public int Id;
            public int brarerio_material_id;
            public int brarerio_reinforcement_id;
            public double section_height;
            public double section_width;
            public XYZ pstart;
            public XYZ pend;
            public XYZ local_Z;
        }

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            // The export database must be initialised before anything is measured; if it is not,
            // the command warns and fails without writing a file.
            if (ExportInitializer.InitDatabase(this.RevitDocument) != true)
            {
                MessageBox.warning("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                return Result.Failed;
            }


            View activeView = this.RevitDocument.ActiveView;

            var design_elements = new List<DesignElementData>();

            // Only walls visible in the active view are collected.
            var coll = new FilteredElementCollector(this.RevitDocument, activeView.Id).OfClass(typeof(Wall));

            foreach (Element e in coll)
            {
                Wall wall = e as Wall;
                if (wall == null)
                {
                    continue;
                }


                var de_data = new DesignElementData();


                // determine local Z in direction of this wall
                var anmod = (e as Element).GetAnalyticalModel();
                // Walls without an analytical surface are skipped, and so are surfaces whose
                // geometry comes back empty.
                if (anmod is AnalyticalModelSurface anmod_surface)
                {
                    var analyticalGeometryOptions = new Autodesk.Revit.DB.Options();
                    analyticalGeometryOptions.ComputeReferences = true;

                    analyticalGeometryOptions.DetailLevel = ViewDetailLevel.Fine;

                    var anal_geo = anmod_surface.get_Geometry(analyticalGeometryOptions);
                    if (anal_geo.Count() == 0)
                    {
                        continue;
                    }
                    var anal_bbox = anal_geo.GetBoundingBox();

                    // Local frame: X is world up, Z is the wall's orientation, Y = Z × X runs
                    // along the wall, and the origin is the bounding-box centre; orientation
                    // (0,1,0) gives Y = (1,0,0).
                    var tf = new Transform(Transform.Identity);
                    tf.BasisX = new XYZ(0, 0, 1);
                    tf.BasisZ = wall.Orientation.Normalize();
                    tf.BasisY = tf.BasisZ.CrossProduct(tf.BasisX);
                    tf.Origin = 0.5 * (anal_bbox.Min + anal_bbox.Max);

                    var inv_tf = tf.Inverse;

                    // Local X is just height relative to the origin, so the min corner always has
                    // the smaller local X and the span end minus start is non-negative; the order
                    // on local Y depends on the sign of the orientation, hence the Abs below.
                    var start_local = inv_tf.OfPoint(anal_bbox.Min);
                    var end_local = inv_tf.OfPoint(anal_bbox.Max);

                    // The start point sits at the bottom of the box and at its centre in the other
                    // two local axes. For a box (0,0,0)–(4,0.2,3) with orientation (0,1,0), the
                    // local corners are (−1.5,−2,−0.1) and (1.5,2,0.1), so pstart is (2,0.1,0),
                    // pend is (2,0.1,3) and section_height is 4.
                    var rel_start = new XYZ(start_local.X, 0.5 * (start_local.Y + end_local.Y), 0.5 * (start_local.Z + end_local.Z));

                    // Ids count up from 301 in collection order: the first accepted wall gets 301
                    // and the second gets 302.
                    de_data.Id = design_elements.Count + 300 + 1;
                    de_data.pstart = tf.OfPoint(rel_start);
                    de_data.pend = de_data.pstart + (end_local.X - start_local.X) * tf.BasisX;
                    de_data.section_height = Math.Abs(end_local.Y - start_local.Y);
                    // Width is the wall thickness, and local_Z is the along-wall axis, the same
                    // axis the section height was measured on.
                    de_data.section_width = wall.Width;
                    de_data.local_Z = tf.BasisY;

                    // Asserts that start and end do not coincide, which would mean an element of
                    // zero height.
                    BrareRio.Debug.rvt_assert(de_data.pstart.DistanceTo(de_data.pend) > 0.0001);

                    design_elements.Add(de_data);
                }
            }


            // When no wall was usable, the command succeeds without creating or touching the data
            // file.
            if (design_elements.Count == 0)
            {
                return Result.Succeeded;
            }


            var sMainPathName = BrareRio.Application.Instance.MainSystemPathName(this.RevitDocument);

            if (CheckAndNotify.IsInvalidPathName(sMainPathName))
            {
                return Result.Failed;
            }

            var mainExportPath = Path.GetDirectoryName(sMainPathName);
            var mainExportFileName = Path.GetFileNameWithoutExtension(sMainPathName);

            // The output goes in the main system file's folder, named after that file with
            // _de_walls.dat appended; a main file named Model with any extension gives
            // Model_de_walls.dat.
            var exportPathDataFileName = Path.Combine(mainExportPath, mainExportFileName + "_de_walls.dat");

            using (DatFile datFile = new DatFile(exportPathDataFileName))
            {
                // The converter must be initialised from the system database before
                // SystemConverter is read, because its positions are used in the DECREATOR block.
                ExportManager.InitializeConverterFromSdb(this.RevitDocument);
                var converter = ExportManager.SystemConverter;

                StreamWriter output = datFile.Writer;
                var numberFormatInfo = datFile.NumberFormat;

                output.WriteLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
                output.WriteLine();

                output.WriteLine("$ Definition of design elements");
                output.WriteLine("$ Exported by BrareRio FEA Extension for Autodesk Revit");
                output.WriteLine();

                output.WriteLine("#DEFINE PROJECT = \"{0}\"", mainExportFileName);
                output.WriteLine();

                output.WriteLine("+PROG AQUA");
                output.WriteLine("HEAD Cross Sections");
                output.WriteLine("PAGE UNII 0");
                output.WriteLine("$ ECHO FULL 0");
                output.WriteLine("CTRL REST");

                foreach (var de_data in design_elements)
                {
                    output.WriteLine();
                    // One rectangular section per element, numbered by its Id; H and B are
                    // converted from feet to metres with five decimals, and MRF is written only
                    // for a positive reinforcement id.
                    output.Write("SREC {0} ", de_data.Id);
                    output.Write("H {0} B {1} ", Utils.Units.ft2m(de_data.section_height).ToString("F5", numberFormatInfo), Utils.Units.ft2m(de_data.section_width).ToString("F5", numberFormatInfo));
                    output.Write("MNO {0} ", de_data.brarerio_material_id);
                    if (de_data.brarerio_reinforcement_id > 0)
                        output.Write("MRF {0} ", de_data.brarerio_reinforcement_id);
                    output.WriteLine();
                }

                output.WriteLine("END");
                output.WriteLine();

                output.WriteLine("+PROG DECREATOR");
                output.WriteLine("HEAD Design Elements");
                output.WriteLine("PAGE UNII 0");

                foreach (var de_data in design_elements)
                {
                    output.WriteLine();

                    // Points and the direction pass through the system converter first; the points
                    // are then converted to metres, while the DRX direction vector is written
                    // without unit conversion.
                    var cdb_pstart = converter.toCdbPos(de_data.pstart);
                    var cdb_pend = converter.toCdbPos(de_data.pend);
                    var cdb_dir = converter.toCdbVec(de_data.local_Z);

                    // NCS reuses the element Id, which ties each design line to the SREC section
                    // written above with the same number.
                    output.WriteLine("DSLN {0} NCS {0} FREF SC HDIV 0.5", de_data.Id, de_data.Id);
                    output.Write(" DGEO LINE");
                    output.Write(" X1 {0} {1} {2}", Utils.Units.ft2m(cdb_pstart.X).ToString("F5", numberFormatInfo), Utils.Units.ft2m(cdb_pstart.Y).ToString("F5", numberFormatInfo), Utils.Units.ft2m(cdb_pstart.Z).ToString("F5", numberFormatInfo));
                    output.Write(" X2 {0} {1} {2}", Utils.Units.ft2m(cdb_pend.X).ToString("F5", numberFormatInfo), Utils.Units.ft2m(cdb_pend.Y).ToString("F5", numberFormatInfo), Utils.Units.ft2m(cdb_pend.Z).ToString("F5", numberFormatInfo));
                    output.Write(" DRX {0} {1} {2}", cdb_dir.X.ToString("F5", numberFormatInfo), cdb_dir.Y.ToString("F5", numberFormatInfo), cdb_dir.Z.ToString("F5", numberFormatInfo));
                    output.WriteLine();
                    output.WriteLine(" DSEL QSEC");
                }

                output.WriteLine("END");
                output.WriteLine();
            } // using


            string msg = "Exported " + design_elements.Count().ToString() + " Design Element Definitions to \n";
            msg += mainExportFileName + "_de_walls.dat";

            MessageBox.notification("Design Elements", msg);

            return Result.Succeeded;
        }
    }
}

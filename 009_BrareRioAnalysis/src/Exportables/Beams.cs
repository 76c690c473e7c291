using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using System.Windows.Controls;
using BrareRio.DBUtils;
using ISystemConverter = BrareRio.DB.ISystemConverter;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Exports a design element of type slab (SLS)
    /// </summary>
    public abstract class DesignElementExportable : ExportableBase, IExportableWithSection
    {
        /// <summary>
        /// Unique Number for BrareRio program
        /// </summary>
        public int DesignElementId;
        /// <summary>
        /// Point1 in global coordinates
        /// </summary>
        public Autodesk.Revit.DB.XYZ XA;   // point 1 in global coordinates
        /// <summary>
        /// Point2 in global coordinates
        /// </summary>
        public Autodesk.Revit.DB.XYZ XE;   // point 2 in global coordinates
        /// <summary>
        /// Orientation for local z-axis
        /// </summary>
        public Autodesk.Revit.DB.XYZ LocalZ;   // point or direction vector in global coordinates for the local z axis
        /// <summary>
        /// Title Text
        /// </summary>
        public string DesignElementTitle = string.Empty;
        /// <summary>
        /// Unique guid for addressing BrareRio class to rvt element
        /// </summary>
        public string Guid = string.Empty;
        /// <summary>
        /// List of structural area ids to be designed
        /// </summary>
        public List<int> StructuralAreaIds = new List<int>();
        /// <summary>
        /// List of story positions
        /// </summary>
        public List<double> LevelPositions = new List<double>();

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public abstract int BrarerioMaterialId { get; }

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public abstract int BrarerioReinforcementMaterialId { get; }

        public abstract string GetRevitElementName();
        public abstract string GetSectionName();

        /// <summary>
        /// Writes BrareRio input for defined design slab element (SLD)
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="nf"></param>
        protected override void subPrint(StreamWriter sr, NumberFormatInfo nf)
        {
            // Without a positive id nothing is written. The assert's condition is true, so it
            // never fires.
            int nDsgn = DesignElementId;
            if (nDsgn <= 0)
            {
                Debug.rvt_assert(true, "Design Element Id not given");
                return;
            }

            // "-" is written when no section id has been assigned yet.
            string nCs = this.BrarerioSectionIdAtStart > 0 ? this.BrarerioSectionIdAtStart.ToString() : "-";
            double fDiv = 0.25;
            sr.Write("DSLN {0} NCS {1} HDIV {2}", nDsgn, nCs, fDiv.ToString("F", nf));

            // title
            if (!String.IsNullOrWhiteSpace(DesignElementTitle))
                sr.Write(" TITL \"{0}\"", DesignElementTitle);
            // guid
            if (!String.IsNullOrWhiteSpace(this.Guid))
                sr.Write(" GUID \"{0}\"", this.Guid);

            sr.WriteLine();

            // Points are converted to metres first and then into the analysis coordinate system.
            ISystemConverter conv = getConverter();

            XYZ p1 = conv.toCdbPos(Utils.Units.pt2m(XA));
            XYZ p2 = conv.toCdbPos(Utils.Units.pt2m(XE));

            sr.Write(" DGEO LINE");
            sr.Write(" X1 {0} {1} {2}", p1.X.ToString("F", nf), p1.Y.ToString("F", nf), p1.Z.ToString("F", nf));
            sr.Write(" X2 {0} {1} {2}", p2.X.ToString("F", nf), p2.Y.ToString("F", nf), p2.Z.ToString("F", nf));

            // if DRX-vector is not defined, BrareRio is assuming a vector from 0/0/0 to the local x-Coordinate of the slab
            // this will result in wrong orientation, if the local x-Coordinates are pointing to the opposite slab direction
            // to prevent this, the DRX-vector has to be set, so that the vector X1 to X2 must be the same direction as DRX
            // else use variable LocalZ, to get desired slab orientation (if set, current projects were not defining this to a valid position input)
            if (this.LocalZ != null && Math.Abs(this.LocalZ.GetLength()) > 1e-6)
            {
                XYZ localZdir = conv.toCdbVec(Utils.Units.pt2m(this.LocalZ)).Normalize();
                sr.Write(" DRX {0} {1} {2}", localZdir.X.ToString("F", nf), localZdir.Y.ToString("F", nf), localZdir.Z.ToString("F", nf));
            }

            for (int i = 0; i < this.StructuralAreaIds.Count; i++)
            {
                // Ids are written 20 to a line. Each group starts a new DSEL record and the rest
                // are separated by commas, so 45 ids give lines of 20, 20 and 5.
                if (i % 20 == 0)
                    sr.Write("\n DSEL QSAR NO {0}", this.StructuralAreaIds[i].ToString());
                else
                    sr.Write(",{0}", this.StructuralAreaIds[i].ToString());
            }

            if (this.LevelPositions.Count > 0)
            {
                for (int i = 0; i < this.LevelPositions.Count; i++)
                {
                    // Level positions are grouped 16 to a line with six decimals.
                    if (i % 16 == 0)
                        sr.Write("\n DSLC REF XI S {0}", this.LevelPositions[i].ToString("F6", nf));
                    else
                        sr.Write(",{0}", this.LevelPositions[i].ToString("F6", nf));
                }

                sr.WriteLine();
            }

            sr.WriteLine();
        }

        #region Sectional geometry informations.
        /// <summary>
        /// Returns the generated BrareRio section id of the section at the start of the wall.
        /// </summary>
        public int BrarerioSectionIdAtStart { get; set; }

        /// <summary>
        /// Returns the generated BrareRio section id of the section at the end of the wall.
        /// </summary>
        public int BrarerioSectionIdAtEnd { get; set; }

        /// <summary>
        /// Contains the geometry data at the start of the element. 
        /// </summary>
        public SectionGeometry SectionGeometryAtStart { get; set; }

        /// <summary>
        /// Contains the geometry data at the end of the element.
        /// </summary>
        public SectionGeometry SectionGeometryAtEnd { get; set; }

        /// <summary>
        /// Elements with equal keys share a section. An empty key means there is no start geometry
        /// to compare.
        /// </summary>
        public virtual string GetUniqueSectionKey()
        {
            if (this.SectionGeometryAtStart == null)
                return string.Empty;

            StringBuilder identifier = new StringBuilder();
            //Add material informations
            identifier.AppendFormat("DSLN:{0}:{1}:", BrarerioMaterialId, BrarerioReinforcementMaterialId);
            identifier.Append(this.SectionGeometryAtStart.ToString());

            // add peripheral reinforcement informations
            if (this.SectionGeometryAtStart.PeripheralReinforcements != null)
            {
                foreach (var rebarset in this.SectionGeometryAtStart.PeripheralReinforcements)
                    identifier.AppendFormat(":BR{0:F0}:{1:F0}", rebarset.BarDiameter * 1000, rebarset.BarDistance * 100);
            }
            
            return identifier.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Exports a design element building upon a wall (SLD)
    /// </summary>
    public class DesignElementWallExportable : DesignElementExportable
    {
        public StructuralWallExportable WallExportable;
        public double WallBaseLength;

        public override Autodesk.Revit.DB.Element Element
        {
            get { return this.WallExportable?.Element; }
        }

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public override int BrarerioMaterialId { get => this.WallExportable != null ? this.WallExportable.BrarerioMaterialId : 0; }

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public override int BrarerioReinforcementMaterialId { get => this.WallExportable != null ? this.WallExportable.BrarerioReinforcementMaterialId : 0; }

        public override string GetRevitElementName()
        {
            // Without a wall or wall type, only the prefix "Wall - " is returned.
            return "Wall - " + (this.WallExportable?.Element as Autodesk.Revit.DB.Wall)?.WallType?.Name;
        }
        public override string GetSectionName()
        {
            // Throws if WallExportable is null. The thickness is taken as metres, and the length
            // is converted from feet.
            double t = this.WallExportable.Thickness;
            double h = Utils.Units.ft2m(this.WallBaseLength);
            StringBuilder identifier = new StringBuilder();
            // For a thickness of 0.25 m and a length of 3.0 m, this gives "Wall - T/L 25/300 cm".
            identifier.AppendFormat("Wall - T/L {0:F0}/{1:F0} cm", t * 100, h * 100);
            return identifier.ToString();
        }
    }

    /// <summary>
    /// Exports a design element building upon a wall core (SLD)
    /// </summary>
    public class DesignElementCoreExportable : DesignElementExportable
    {
        public List<StructuralWallExportable> BaseWallExportables;
        public double WallBaseLength;

        public override Autodesk.Revit.DB.Element Element
        {
            // First() throws on an empty list. Only a null list is guarded.
            get { return this.BaseWallExportables?.First().Element; }
        }

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public override int BrarerioMaterialId { get => this.BaseWallExportables != null ? this.BaseWallExportables.First().BrarerioMaterialId : 0; }

        /// <summary>
        /// Gets Revit Material Id which is assigned to the wall
        /// </summary>
        public override int BrarerioReinforcementMaterialId { get => this.BaseWallExportables != null ? this.BaseWallExportables.First().BrarerioReinforcementMaterialId : 0; }

        public override string GetRevitElementName()
        {
            return "Core - " + this.DesignElementTitle;
        }
        public override string GetSectionName()
        {
            // Thicknesses within 1 cm of each other count as equal. If they still differ, "*" is
            // shown instead of a value.
            List<double> thyList = (from wx in this.BaseWallExportables select wx.Thickness).Distinct(new WPF.Math.LengthEqualityComparer(1e-2)).ToList();
            string t = thyList.Count > 1 ? "*" : (thyList.First() * 100).ToString("F0");
            double h = Utils.Units.ft2m(this.WallBaseLength);
            StringBuilder identifier = new StringBuilder();
            identifier.AppendFormat("{0} - T/L {1}/{2:F0} cm", this.DesignElementTitle, t, h * 100);
            return identifier.ToString();
        }

        /// <summary>
        /// Returns a unique key to determine wether or not two design element exportables have the same input.
        /// </summary>
        /// <returns>Unique key representing the element's state.</returns>
        public override string GetUniqueSectionKey()
        {
            // Unlike the base key, this one includes the title and leaves out the peripheral
            // reinforcement, so cores with different titles never share a section.
            if (this.SectionGeometryAtStart == null)
                return string.Empty;

            StringBuilder identifier = new StringBuilder();
            //Add material informations
            identifier.AppendFormat("{0}:{1}:{2}:", this.DesignElementTitle, BrarerioMaterialId, BrarerioReinforcementMaterialId);
            identifier.Append(this.SectionGeometryAtStart.ToString());

            return identifier.ToString();
        }
    }
}

using System;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;
using Math = System.Math;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Exportable for the command SLN
    /// Structural element defined via one set of start, middle (optional), and end  point.
    /// Data such as brarerio material and cross-section are provided via  properties.
    /// </summary>
    public class StructuralLine : ExportableBase, IExportableWithMaterial, IExportableWithSection
    {
        #region props fields + init

        public int BrarerioMaterialId { get; set; }
        public int BrarerioReinforcementMaterialId { get; set; }

        public int BrarerioSectionIdAtStart { get; set; }
        public int BrarerioSectionIdAtEnd { get; set; }

        public int StructuralLineId { get; set; }

        /// <summary>
        /// Revit family instance which corresponds to this exportable
        /// </summary>
        public FamilyInstance FamilyInstance
        {
            get { return m_element; }
        }
        FamilyInstance m_element;

        public override Element Element
        {
            get { return m_element; }
        }

        /// <summary>
        /// Structural Material associated with this exportable
        /// </summary>
        public Material Material
        {
            get { return m_material; }
        }
        Material m_material;

        /// <summary>
        /// Section geometry at start point
        /// </summary>
        public SectionGeometry SectionGeometryAtStart
        {
            get { return m_sectionStart; }
        }
        SectionGeometry m_sectionStart;

        /// <summary>
        /// Section geometry at end point
        /// </summary>
        public SectionGeometry SectionGeometryAtEnd
        {
            get { return m_sectionEnd; }
        }        
        SectionGeometry m_sectionEnd;

        /// <summary>
        /// Revit geometry: eccentricity at the start point
        /// </summary>
        XYZ m_eccentricityStart = new XYZ();

        /// <summary>
        /// Revit geometry: eccentricity at the end point
        /// </summary>
        XYZ m_eccentricityEnd = new XYZ();
        
        /// <summary>
        /// CADINP geometry: normal of this line
        /// </summary>
        XYZ m_normal = new XYZ();

        /// <summary>
        /// CADINP geometry: rotation of this line
        /// </summary>
        double m_rotation;

        /// <summary>
        /// Reinforcement boundary; value not accessible in UI at the moment.
        /// </summary>
        public double ReinforcementBoundaryOffsetUpper = 40.0 / 1000.0;

        /// <summary>
        /// Reinforcement boundary; value not accessible in UI at the moment.
        /// </summary>
        public double ReinforcementBoundaryOffsetLower = 40.0 / 1000.0;

        IExportable m_curveExportable;

        ESLineProperties m_lineProperties;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="element">Revit Family instance.</param>
        /// <param name="analyticalCurve">
        /// Revit Curve element which defines the geometry.
        /// The curve may not be used for the geometric transformation from the Revit Element to the Exportable,
        /// because some the Exportable might be used in eccentric references whereby its original geometry
        /// is actually required.
        /// </param>
        /// <param name="line_props">
        /// Analysis specific properties to be exported e.g. storey number, cadinp id etc.
        /// </param>
        public StructuralLine(FamilyInstance element, Curve analyticalCurve, ESLineProperties line_props)
        {
            // All three inputs are needed; line_props is dereferenced unguarded in
            // SetSectionProperties and subPrint.
            if ((null == element) || (null == analyticalCurve) || (null == line_props))
                throw new ArgumentNullException(); // Invalid input to this structural line
            m_element = element;

            // store instance properties
            m_lineProperties = line_props;
            StructuralLineId = (null != m_lineProperties) ? m_lineProperties.Id : 0;

            // fetch material
            ElementId material_id = MaterialHelper.getElementMaterial(element);
            // A null Document or a non-material id leaves m_material null; the key builders skip a
            // null material.
            m_material = element.Document?.GetElement(material_id) as Material;

            // prepare curve export
            m_curveExportable = CurveExportableCreator.createCurveExportable(analyticalCurve);
            // An unsupported curve type fails the whole element here, before any geometry is
            // computed.
            if (null == m_curveExportable)
                throw new ExportableException("Geometry not supported.", element.Id);

            // extract geometric trafo
            getGeometryParameters(element, analyticalCurve, out m_eccentricityStart, out m_eccentricityEnd, out m_normal, out m_rotation);
            // Geometry comes back in Revit internal units and radians; the output file expects
            // meters and degrees.
            m_eccentricityStart = Units.pt2m(m_eccentricityStart);
            m_eccentricityEnd = Units.pt2m(m_eccentricityEnd);
            m_rotation = Units.rad2deg(m_rotation);
        }

        /// <summary>
        /// slab_thick_width must hold at least two entries, thickness then width, whenever the
        /// placement is centric.
        /// </summary>
        public void SetSectionProperties(SectionGeometry sectionStart, SectionGeometry sectionEnd, double[] slab_thick_width)       
        {
            m_sectionStart = sectionStart;
            m_sectionEnd = sectionEnd;

            // The slab plate is attached only for centric placement; eccentric lines keep the
            // section as given.
            bool is_centric = (m_lineProperties.SectionPlacement == ESLineProperties.SectionPlacementType.centric);

            if (null != m_sectionStart && is_centric)
            {
                m_sectionStart.TBeamPlateThickness = slab_thick_width[0];
                m_sectionStart.TBeamPlateWidth = slab_thick_width[1];
            }

            if (null != m_sectionEnd && is_centric)
            {
                m_sectionEnd.TBeamPlateThickness = slab_thick_width[0];
                m_sectionEnd.TBeamPlateWidth = slab_thick_width[1];
            }
        }

        /// <summary>
        /// Empty when there is no material, so all such lines share one key.
        /// </summary>
        public string CreateUniqueMaterialKey()
        {
            StringBuilder result = new StringBuilder();

            if (m_material != null)
            {
                result.Append(m_material.UniqueId.ToString());
            }

            return result.ToString();
        }

        /// <summary>
        /// Sections are shared only when family type, material and both end sections match; the
        /// trailing colon separates the parts.
        /// </summary>
        public string GetUniqueSectionKey()
        {
            StringBuilder result = new StringBuilder();

            if (FamilyInstance != null)
            {
                result.Append(FamilyInstance.Symbol?.Name ?? string.Empty).Append(':');
            }

            if (m_material != null)
            {
                result.Append(m_material.Name).Append(':');
            }

            if (m_sectionStart != null)
            {
                result.Append(m_sectionStart.ToString()).Append(':');
            }

            if (m_sectionEnd != null)
            {
                result.Append(m_sectionEnd.ToString()).Append(':');
            }

            return result.ToString();
        }

        #endregion // props fields init

        /// <summary>
        /// Print exportable object to CADINP file
        /// </summary>
        /// <param name="sr">File being printed to</param>
        /// <param name="nfi">Number Formatter Information</param>
        protected override void subPrint(StreamWriter sr, System.Globalization.NumberFormatInfo nfi)
        {
            // Eccentricities take effect only when the global switch allows them and this line is
            // placed eccentrically.
            bool using_eccentricities = StructuralElementExportableBase.AllowExcentricity && (m_lineProperties.SectionPlacement == ESLineProperties.SectionPlacementType.eccentric);

            // Without a positive start section no SLN is written at all.
            if (0 < BrarerioSectionIdAtStart)
            {
                // SLN-Kommando

                string cmd_sln = "SLN";
                if (0 < StructuralLineId)
                {
                    cmd_sln += string.Format(" {0} ", StructuralLineId);
                }
                string cmd_styp = " STYP";
                string cmd_sdiv = " SDIV";

                if (0 < BrarerioSectionIdAtStart)
                {
                    // SNO = section no
                    if (0 < BrarerioSectionIdAtEnd && BrarerioSectionIdAtEnd != BrarerioSectionIdAtStart)
                    {
                        // section changes e.g. tapered beam
                        cmd_sln += string.Format(" SNO '{0}.{1}' ", BrarerioSectionIdAtStart, BrarerioSectionIdAtEnd);
                    }
                    else
                    {
                        cmd_sln += string.Format(" SNO {0,5} ", BrarerioSectionIdAtStart);
                    }

                    // STYP
                    ESLineProperties.ElementStiffnessType analysis_type = m_lineProperties.AnalysisElementType;
                    // The column and beam letters each have an eccentric and a centric variant,
                    // chosen by using_eccentricities.
                    if (ESLineProperties.ElementStiffnessType.BeamRigidWeb == analysis_type)
                    {
                        if (m_element.StructuralType == StructuralType.Column)
                        {
                            cmd_styp += string.Format(" {0}", using_eccentricities ? "L" : "O");
                        }
                        else
                        {
                            cmd_styp += string.Format(" {0}", using_eccentricities ? "B" : "N");
                        }
                    }
                    else if (ESLineProperties.ElementStiffnessType.Truss == analysis_type)
                    {
                        cmd_styp += " T";
                    }
                    else if (ESLineProperties.ElementStiffnessType.Cable == analysis_type)
                    {
                        cmd_styp += " C";
                        // A cable with zero mesh density gets a Z suffix, which pairs with
                        // omitting SDIV below.
                        if (Math.Abs(m_lineProperties.MeshDensity) <= 1E-8)
                        {
                            cmd_styp += "Z";
                        }
                    }
                }

                // write first part
                sr.Write(cmd_sln);

                if (0 < m_lineProperties.PrimaryGroup)
                {
                    sr.Write(" GRP {0}", m_lineProperties.PrimaryGroup);
                }

                // Mesh density is stored in feet; for example 3.28084 ft is written as SDIV
                // 1.00[m].
                if (Math.Abs(m_lineProperties.MeshDensity) > 1E-8)
                {
                    double mesh = Units.ft2m(m_lineProperties.MeshDensity);
                    cmd_sdiv = string.Format(" SDIV {0}[m]", mesh.ToString("F", nfi));
                }

                // write it here to be able to adjust the SDIV value
                if (cmd_styp.Length > 5)
                {
                    sr.Write(cmd_styp);
                }

                if (cmd_sdiv.Length > 5)
                {
                    sr.Write(cmd_sdiv);
                }

                // write third part
                // write DRX DRY DRZ
                XYZ drxyz = getConverter().toCdbVec(m_normal);
                // For slab systems the normal is flattened to the plan; a vanishing result writes
                // no direction at all.
                if (ExportToSlabSystem)
                    drxyz = new XYZ(drxyz.X, drxyz.Y, 0.0);
                if (drxyz.GetLength() > 1E-6)
                {
                    sr.Write(" DRX {0} DRY {1} DRZ {2}", drxyz.X.ToString("F", nfi),
                                                             drxyz.Y.ToString("F", nfi), drxyz.Z.ToString("F", nfi));
                }
                // write DROT
                if (Math.Abs(m_rotation) > 1E-6)
                {
                    sr.Write(" DROT {0}", m_rotation.ToString("F", nfi));
                }

                // write eccentricities if available
                if (using_eccentricities)
                {
                    XYZ startEccentricity = getConverter().toCdbVec(m_eccentricityStart);
                    XYZ endEccentricity = getConverter().toCdbVec(m_eccentricityEnd);
                    // Zero eccentricity vectors are omitted so the program's defaults apply.
                    if (!startEccentricity.IsZeroLength())
                    {
                        sr.Write(" EXA {0} {1} {2}", startEccentricity.X.ToString("F", nfi),
                                                     startEccentricity.Y.ToString("F", nfi), startEccentricity.Z.ToString("F", nfi));
                    }

                    if (!endEccentricity.IsZeroLength())
                    {
                        sr.Write(" EXE {0} {1} {2}", endEccentricity.X.ToString("F", nfi),
                                                     endEccentricity.Y.ToString("F", nfi), endEccentricity.Z.ToString("F", nfi));
                    }
                }


                // Check for released dof
                if (m_lineProperties.AnalysisElementType == ESLineProperties.ElementStiffnessType.BeamRigidWeb)
                {
                    string relstart = m_lineProperties.releaseAtStart.ToCadinpRepresentation();
                    string relend = m_lineProperties.releaseAtEnd.ToCadinpRepresentation();
                    if (relstart.Length > 0)
                    {
                        sr.Write(" FIXA {0}", relstart);
                    }
                    if (relend.Length > 0)
                    {
                        sr.Write(" FIXE {0}", relend);
                    }
                    string relcon = m_lineProperties.releaseAtConnections.ToCadinpRepresentation();
                    // These two release codes both mean the default connection and are written as
                    // PLA.
                    if (relcon == "PPMM" || relcon == "F")
                    {
                        sr.Write(" XFLG PLA"); // default node to node connection
                    }
                    else if (relcon.Length > 0)
                    {
                        sr.Write(" XFLG {0}", relcon);
                    }
                }
                else if (!m_lineProperties.Intersect)
                {
                    // Not intersected
                    sr.Write(" XFLG PLA");
                }

                // write title
                // ----------------
                string title = m_lineProperties.Name;
                // Title falls back from the line name to the Mark parameter to the element name;
                // if all are blank no TITL is written.
                if (string.IsNullOrWhiteSpace(title))
                {
                    var markParam = Element?.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                    if (markParam != null && markParam.HasValue) {
                        title = markParam.AsString();
                    }
                }

                if (string.IsNullOrWhiteSpace(title))
                {
                    title = Element?.Name ?? string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(title))
                {
                    sr.Write(" TITL \"{0}\"", title);
                }

                // end sln command
                sr.WriteLine();

                // write second part
                printChild(m_curveExportable, sr, nfi);

                // write fourth part
                sr.WriteLine("GUID \"{0}\"", m_element.UniqueId);

                // empty line
                sr.WriteLine();
            }
            else
                // Das sollte nicht auftauchen!
                Debug.rvt_assert(false);
        }


        /// <summary>
        /// Region helping with geometric transformation.
        /// </summary>
        #region helpers

        /// <summary>
        /// Extracts the geometric transformation.
        /// The eccentricities are the difference between the Analytical Model Curve and the location curve.
        /// The normal direction is the Z-Axis of the coordinate system of the Revit Family Instance.
        /// </summary>
        /// <param name="element">Revit Family Instance.</param>
        /// <param name="analyticalCurve">Revit Analytical Model Curve.</param>
        /// <param name="eccentricityStart">Eccentricity at start point.</param>
        /// <param name="eccentricityEnd">Eccentricity at end point.</param>
        /// <param name="normal">Normal direction.</param>
        /// <param name="rotation">Rotation about normal axis.</param>
        static void getGeometryParameters(FamilyInstance element, Curve analyticalCurve, out XYZ eccentricityStart, out XYZ eccentricityEnd, out XYZ normal, out double rotation)
        {
            eccentricityStart = new XYZ();
            eccentricityEnd = new XYZ();
            normal = new XYZ();
            rotation = 0.0;

            Transform t = Transform.Identity;
            // If the coordinate system cannot be determined, all outputs stay zero.
            bool check = ElementGeometry.getFamilyInstanceCoordinateSystem(element, out t, out rotation);
            if (!check)
            {
                Debug.rvt_assert(false);
                return;
            }

            if (element.Location is LocationPoint)
            {
                // Columns in Revit 2012 did not save their eccentricities: calculate the eccentricities
                LocationPoint locPoint = element.Location as LocationPoint;
                XYZ point = locPoint.Point;
                // The start point stands in for the mid point; only plan offsets are kept, Z is
                // zeroed.
                XYZ midPoint = analyticalCurve.GetEndPoint(0); // mid point coordinates are not available
                XYZ endPoint = analyticalCurve.GetEndPoint(1);
                eccentricityStart = new XYZ(point.X - midPoint.X, point.Y - midPoint.Y, 0.0);
                eccentricityEnd = new XYZ(point.X - endPoint.X, point.Y - endPoint.Y, 0.0);
            }
            else if (element.Location is LocationCurve)
            {
                LocationCurve locCurve = element.Location as LocationCurve;
                var loccurve = locCurve.Curve;
                // Curves shorter than 1E-4 ft are skipped, leaving zero eccentricities.
                if (loccurve != null && loccurve.Length > 1E-4)
                {
                    XYZ s1 = loccurve.GetEndPoint(0), s2 = loccurve.GetEndPoint(1);
                    Transform d1 = analyticalCurve.ComputeDerivatives(0, true),
                              d2 = analyticalCurve.ComputeDerivatives(1, true);

                    eccentricityStart = s1 - d1.Origin;
                    eccentricityEnd = s2 - d2.Origin;

                    // Removing the tangent component keeps only the offset across the beam; for
                    // example an offset (1,1,0) along tangent (1,0,0) becomes (0,1,0).
                    var b1 = d1.BasisX.Normalize();
                    var b2 = d2.BasisX.Normalize();

                    // project onto tangent direction
                    // so the beam may still be planar eccentric.
                    // if required, a setting may allow configuring this behaviour.

                    double e1 = eccentricityStart.DotProduct(b1);
                    double e2 = eccentricityEnd.DotProduct(b2);

                    eccentricityStart -= e1 * b1;
                    eccentricityEnd -= e2 * b2;
                }
            }

            normal = t.BasisZ.Normalize();
            Debug.rvt_assert(!normal.IsZeroLength());

            return;
        }
        #endregion // helpers
    }
}

/*
 * Wraps a Revit foundation element for export. The base constructor records the element, its
 * material and its host, which is the host element of a boundary condition or the host of a family
 * instance. IsolatedFoundation adds the foundation type, location and soil profile, and reads
 * footing size, cover and eccentricity from Revit parameters. It also finds the structural column
 * that stands on the footing and measures that column's section in footing coordinates.
 * getFootingXform, which that measurement uses, depends on the transform given through
 * setCoordinateSystem.
 */
using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Data;
using BrareRio.DBUtils;
using BrareRio.Analysis.Properties;
using Application = BrareRio.Application;
using ISystemConverter = BrareRio.DB.ISystemConverter;
using static BrareRio.Analysis.FoundationExportManager;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Exports a structural foundation.
    /// </summary>
    class StructuralFoundation : ExportableBase2
    {
        public string Position { get; set; }
        public Autodesk.Revit.DB.XYZ Location { get; set; }
        protected Autodesk.Revit.DB.Element m_element;
        public Autodesk.Revit.DB.Material Material { get; set; }
        public FoundationType TypeOfFoundation;

        /// <summary>
        /// Reference to the host element of the foundation.
        /// </summary>
        public ElementId HostId { get; protected set; }

        /// <summary>
        /// Creates a structural foundation exportable from a Revit element.
        /// </summary>
        /// <param name="elem">The foundation element.</param>
        public StructuralFoundation(Autodesk.Revit.DB.Element elem)
        {
            if (elem == null)
            {
                throw new System.ArgumentNullException();
            }
            m_element = elem;
            // The Revit unique id serves as the title; IsolatedFoundation sets it again to the
            // same value.
            Title = m_element.UniqueId;
            TypeOfFoundation = FoundationType.Undefined;
            Position = " ";
            Location = null;
            // Zero means no soil profile is known yet; getBrarerioSoilProfile relies on this to
            // fall back to the shared parameter.
            SoilProfileId = 0;
            ElementId materialId = MaterialHelper.getElementMaterial(elem);
            // If the element has no document, or the id does not resolve to a Material, Material
            // stays null.
            Material = elem.Document?.GetElement(materialId) as Autodesk.Revit.DB.Material;

            // Both checks compare exact runtime types, so a class derived from FamilyInstance
            // takes the last branch and gets no host id.
            if (IsBoundaryCondition)
            {
                Autodesk.Revit.DB.Structure.BoundaryConditions be = m_element as Autodesk.Revit.DB.Structure.BoundaryConditions;
                HostId = be.HostElement != null ? be.HostElement.Id : ElementId.InvalidElementId;
            }
            else if (IsFamilyInstance)
            {
                Autodesk.Revit.DB.FamilyInstance fi = m_element as Autodesk.Revit.DB.FamilyInstance;
                HostId = fi.Host != null ? fi.Host.Id : ElementId.InvalidElementId;
            }
            else
            {
                HostId = ElementId.InvalidElementId;
            }

        }

        public bool IsBoundaryCondition
        {
            get { return m_element.GetType() == typeof(Autodesk.Revit.DB.Structure.BoundaryConditions);}
        }

        public bool IsFamilyInstance
        {
            get { return m_element.GetType() == typeof(Autodesk.Revit.DB.FamilyInstance); }
        }

        /// <summary>
        /// Sets the coordinate system of the foundation.
        /// </summary>
        /// <param name="cs">Transform of the structural item.</param>
        public void setCoordinateSystem(Transform cs)
        {
            // getFootingXform calls Multiply on the value stored here, so a non-null transform
            // must be in place before it is used.
            Transform = cs;
        }

        public override Autodesk.Revit.DB.Element Element { get { return m_element; } }

        public int SoilProfileId { get; protected set; }

        public Autodesk.Revit.DB.Transform getFootingXform()
        {
            //bring the soil result into the object coordinate system
            ISystemConverter conv = getConverter();
            // The converter yields the matrix that takes the program's system coordinates into
            // Revit coordinates.
            Transform xf = conv.fromCdbMatrix(Transform.Identity);
            Transform xFootF = FootingSystem;
            // Revit's A.Multiply(B) applies B first, so the result is FootingSystem * Transform *
            // converter matrix. The inverse then maps system coordinates back into the footing's
            // own frame.
            xf = Transform.Multiply(xf);
            xf = xFootF.Multiply(xf);  //apply connection coordinate system
            xf = xf.Inverse;           //bring soiling results from sytem coordinates to connection coordinate system
            return xf;
        }

    }

    /// <summary>
    /// Handles the conversion of a family instance with role footing to BrareRio cross section foundation geometry.
    /// </summary>
    class IsolatedFoundation : StructuralFoundation , IStructuralFoundationDimensions
    {
        public IsolatedFoundation(Autodesk.Revit.DB.FamilyInstance elem, Autodesk.Revit.DB.XYZ loc, PropertyManager property_manager, FoundationType type = FoundationType.Isolated) : base(elem)
        {
            if (elem == null)
            {
                throw new System.ArgumentNullException();
            }
            TypeOfFoundation = type;
            Title = m_element.UniqueId;
            Location = loc;

            // If the property manager returns no point properties, SoilProfileId keeps the zero
            // set by the base constructor.
            ESPointProperties props = property_manager.getProperties(elem) as ESPointProperties;
            if (props != null)
                SoilProfileId = props.SoilProfile;
        }

        /// <summary>
        /// Returns the soil profile id of the foundation.
        /// </summary>
        /// <returns></returns>
        public int getBrarerioSoilProfile()
        {
            // The shared parameter is read lazily and its value cached. A stored value of 0 cannot
            // be told apart from unset, so it is read again on every call.
            if (SoilProfileId == 0)
            {
                var param = new SharedParameter(m_element.Document, SharedParameter.Parameter.BrareRio_SoilProfile);
                var p = param.getElementParameter(m_element);
                if (p == null || !p.HasValue)
                    return 0;
                SoilProfileId = p.AsInteger();
            }

            return SoilProfileId;
        }

        public double getFoundationWidth()
        {
            double width = 0.0;
            // Width and length come from the family type, not the instance, so all footings of one
            // type report the same size. A missing parameter gives 0.
            var r = (m_element as FamilyInstance).Symbol;
            if (r.hasParameter("by"))
            {
                r.readParameter("by", out width);
            }
            return width;
        }

        public double getFoundationLength()
        {
            double length = 0.0;
            var r = (m_element as FamilyInstance).Symbol;
            if (r.hasParameter("bx"))
            {
                r.readParameter("bx", out length);
            }
            return length;
        }

        private double getFoundationHigh()
        {
            double internalHigh = 0.0;

            var r = (m_element as FamilyInstance).Symbol;
            // The four names are tried in this order and the first one present wins. If none is
            // present the height is 0.
            if (r.hasParameter("Stärke"))
            {
                r.readParameter("Stärke", out internalHigh);
            }
            else if (r.hasParameter("Thickness"))
            {
                r.readParameter("Thickness", out internalHigh);
            }
            else if (r.hasParameter("Höhe"))
            {
                r.readParameter("Höhe", out internalHigh);
            }
            else if (r.hasParameter("h"))
            {
                r.readParameter("h", out internalHigh);
            }

            return internalHigh;
        }

        /// <summary>
        /// Outer and interior height are the same value, so the footing is treated as having one
        /// uniform height.
        /// </summary>
        public double getFoundationOuterHigh()
        {
            return getFoundationHigh();
        }

        public double getFoundationInteriorHigh()
        {
            return getFoundationHigh();
        }

        /// <summary>
        /// The result is the largest cover found among the common cover type, each exposed face's
        /// cover type and the four built-in cover parameters. It is 0 if none of them gives a
        /// cover.
        /// </summary>
        public double getMaxCover()
        {
            double MAXcover = 0;
            RebarHostData hostData = RebarHostData.GetRebarHostData(m_element);

            IList<Reference> ExpFaces = hostData.GetExposedFaces();

            double cover = 0;
            if (hostData.GetCommonCoverType() != null)
                cover = hostData.GetCommonCoverType().CoverDistance;
            MAXcover = Math.Max(cover, MAXcover);
            for (int i = 0; i < ExpFaces.Count; i++)
            {
                if (hostData.GetCoverType(ExpFaces[i]) != null)
                {
                    cover = hostData.GetCoverType(ExpFaces[i]).CoverDistance;
                    if (cover > MAXcover)
                    {
                        MAXcover = cover;
                    }
                }
            }
            BuiltInParameter[] bParamCN = new BuiltInParameter[]
            {
                BuiltInParameter.CLEAR_COVER_OTHER,             //Seitenfläche
                BuiltInParameter.CLEAR_COVER_TOP,               //Oberseite
                BuiltInParameter.CLEAR_COVER_BOTTOM,            //Unterseite
                BuiltInParameter.CLEAR_COVER_EXTERIOR,          //Außenfläche
            };
            foreach (var bParam in bParamCN)
            {
                Parameter p = m_element.get_Parameter(bParam);
                if (p != null)
                {
                    // These cover parameters store the id of a RebarCoverType, not a distance, so
                    // the distance is read from the referenced element.
                    ElementId id = p.AsElementId();
                    RebarCoverType c = m_element.Document.getElement<RebarCoverType>(id);
                    if (c != null && c.CoverDistance > MAXcover) 
                    {
                        MAXcover = c.CoverDistance;
                    }
                }

            }
            return MAXcover;
        }

        public double getBottomCover()
        {
            // The start value is only ever raised. For example, a bottom cover type of 0.03 leaves
            // the result at 0.05, while 0.07 replaces it.
            double bottomCover = 5.0/100.0;

            Parameter barmCN = m_element.get_Parameter(BuiltInParameter.CLEAR_COVER_BOTTOM);//Bottom cover in inine component or footing
            if (barmCN != null)
            {
                ElementId id = barmCN.AsElementId();
                RebarCoverType c = m_element.Document.getElement<RebarCoverType>(id);
                if (c != null && c.CoverDistance > bottomCover)
                {
                    bottomCover = c.CoverDistance;
                }
            }
            return bottomCover;
        }



        public double getEccentricityX()
        {
            double result = 0.0;
            // Eccentricities are read from the instance, unlike the footing dimensions, which come
            // from the type. An absent parameter gives 0.
            if (m_element.hasParameter("ex"))
                m_element.readParameter("ex", out result);
            return result;
        }

        public double getEccentricityY()
        {
            double result = 0.0;
            if (m_element.hasParameter("ey"))
                m_element.readParameter("ey", out result);
            return result;
        }

        /// <summary>
        /// The base implementation always reports zero; derived classes may override it.
        /// </summary>
        public virtual double getEccentricityZ()
        {
            double result = 0.0;
            return result;
        }

        #region Calculation of size

        /// <summary>
        /// Retrieves the column connected to the foundation.
        /// </summary>
        private Autodesk.Revit.DB.Element getFoundationConnectedElement()
        {
            // The local named column is the footing itself. Its location point is the reference
            // for picking among several columns.
            var column = m_element as Autodesk.Revit.DB.FamilyInstance;
            var loc = column.Location as Autodesk.Revit.DB.LocationPoint;
            if (loc == null)
                return null;
            var ret = ElementGeometry.findIntersecElements(column.Document, column, null, 1.01).Where(el => el is FamilyInstance && (el as FamilyInstance).StructuralType == Autodesk.Revit.DB.Structure.StructuralType.Column);
            if (!ret.Any())
                return null;
            // One candidate is taken as is. With several, the one whose analytical curve starts at
            // the footing point is chosen; `== true` treats a missing analytical model or curve as
            // no match, so the result can still be null.
            var conn_column = ret.Count() == 1 ? ret.First() : ret.FirstOrDefault(el => (el.GetAnalyticalModel() as AnalyticalModelColumn)?.GetCurve()?.GetEndPoint(0).IsAlmostEqualTo(loc.Point) == true);
            return conn_column;  //column from the housmodell
        }

        private Autodesk.Revit.DB.Face findColumnSection(Autodesk.Revit.DB.Element column = null)
        {
            // Taking an already found column lets getHostColumnBoundingBoxDimensions avoid
            // searching for intersecting elements a second time.
            column = column ?? getFoundationConnectedElement();
            if (column == null)
                return null;
            var solid = (column as FamilyInstance).getElementSectionFromSolid();
            return solid;
        }

        

        /// <summary>
        /// Determines the dimensions by calculating the bounding box, regardless of the cross section form.
        /// </summary>
        public void getHostColumnBoundingBoxDimensions(out double y, out double z)
        {
            y = 0.0;
            z = 0.0;
            Autodesk.Revit.DB.Element column = getFoundationConnectedElement();
            Autodesk.Revit.DB.Face face = findColumnSection(column);
            if (face == null)
                return;
            // Transforming the edge points into footing coordinates makes the X and Y extents line
            // up with the footing's own axes rather than the project axes.
            Transform xForm = getFootingXform();

            List<Curve> lst_crv = new List<Curve>();
            foreach (EdgeArray lp in face.EdgeLoops)
            {
                foreach (Edge edge in lp)
                {
                    lst_crv.Add(edge.AsCurveFollowingFace(face));
                }
            }
            var pts = lst_crv.toPolyline().Select(pt => xForm.OfPoint(pt));
            // The outline starts at the first point and grows to include every other point. y is
            // the extent along footing X and z the extent along footing Y, and both stay 0 when no
            // column section is found.
            Outline outline = new Outline(pts.First(), pts.First());
            pts.ForEach(pt => outline.AddPoint(pt));
            y = outline.MaximumPoint.X-outline.MinimumPoint.X;
            z = outline.MaximumPoint.Y - outline.MinimumPoint.Y;
        }
        #endregion

    }
}

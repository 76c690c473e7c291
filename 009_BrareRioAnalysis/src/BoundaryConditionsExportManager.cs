/*
 * Turns a Revit BoundaryConditions element into export objects for point, line or area supports.
 * createExportables first checks whether the support follows its host's axes and, if so, asks
 * geHostCoordinateSystemInRevitCordinates for a frame and rotation. It then reads the support kind
 * from a parameter and hands off to one of three builders. Each builder gets its geometry (a
 * point, a curve, or boundary curves from the host's analytical surface or the element's own
 * loops). It then fills per-axis fixity and spring stiffness through the support-type and
 * stiffness helpers, converting stiffness out of Revit internal units. The class holds no state;
 * every value is read from the element on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using AnalyticalSupportType = Autodesk.Revit.DB.Structure.AnalyticalSupportType;
using BoundaryConditions = Autodesk.Revit.DB.Structure.BoundaryConditions;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Properties;
using BrareRio.Utils;
using BrareRio.UI;
using Math = System.Math;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    static class BoundaryConditionsExportManager
    {
        /// <summary>
        /// Support-kind values compared against the result of getBoundaryType; that method adds one
        /// to the raw parameter value, so a raw 0 maps to PointSupport, 1 to LineSupport and 2 to
        /// AreaSupport.
        /// </summary>
        const AnalyticalSupportType PointSupport = (AnalyticalSupportType)1;
        const AnalyticalSupportType LineSupport = (AnalyticalSupportType)2;
        const AnalyticalSupportType AreaSupport = (AnalyticalSupportType)3;

        /// <summary>
        /// Returns a list with at most one exportable; it is empty when the support kind matches
        /// none of the three constants or when the chosen builder returns null.
        /// </summary>
        public static IList<IExportable> createExportables(BoundaryConditions bCond, PropertyManager property_manager)
        {
            var ret = new List<IExportable>();

            Transform hostCoordinateSytem = null;
            double rotation = 0;
            if (usesHostCoordinateSystem(bCond))
            {
                // rotation is only assigned by this call, so when the host frame is not used it
                // stays 0; the line builder only reads it when a frame is present.
                var avalibale = geHostCoordinateSystemInRevitCordinates(bCond, out hostCoordinateSytem, out rotation);
                if (!avalibale)
                {
                    Debug.rvt_assert(false);
                    Application.Instance.logError(String.Format("BoundaryConditionsExportManager: Failed to determine coordinate system of host element for boundary element {0}.", bCond.Id));
                    // Clearing the frame makes the builders skip setCoordinateSystem and
                    // setNormal, so the support is exported without host axes rather than with
                    // whatever frame the failed lookup left behind.
                    hostCoordinateSytem = null;
                }
            }

            // The as-cast yields null when the property manager returns some other properties
            // type; the builders then leave group id and title unset.
            var props = property_manager.getProperties(bCond) as ESSupportConditionsProperties;

            // A failed parameter read leaves the type at 0, which falls to the default branch and
            // gives an empty list.
            var type = getBoundaryType(bCond);
            switch (type)
            {
                case PointSupport:
                    {
                        var exportable = createPointBoundaryExportable(bCond, hostCoordinateSytem, props);
                        if (exportable != null)
                        {
                            ret.Add(exportable);
                        }
                        break;
                    }
                case LineSupport:
                    {
                        var exportable = createLineBoundaryExportable(bCond, hostCoordinateSytem, rotation, props);
                        if (exportable != null)
                        {
                            ret.Add(exportable);
                        }
                        break;
                    }
                case AreaSupport:
                    {
                        var exportable = createAreaBoundaryExportable(bCond, hostCoordinateSytem, props);
                        if (exportable != null)
                        {
                            ret.Add(exportable);
                        }
                        break;
                    }
                default:
                    Debug.rvt_assert(false);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds a point support with all six degrees of freedom: per axis, fixity is true only
        /// when the mode parameter reads Fixed, and stiffness is non-null only when it reads
        /// Spring.
        /// </summary>
        static IExportable createPointBoundaryExportable(BoundaryConditions bCond, Transform hostCoordinateSytem, ESSupportConditionsProperties props)
        {
            var ret = new PointBoundaryElement(bCond.Point, bCond);

            if (hostCoordinateSytem != null)
            {
                ret.setCoordinateSystem(hostCoordinateSytem);
            }

            var directions = (BoundaryDirection[])Enum.GetValues(typeof(BoundaryDirection));
            foreach (var dir in directions)
            {
                ret.setTranslationalSupport(dir, hasFixedTranslationalSupport(bCond, dir));
                ret.setRotationalSupport(dir, hasFixedRotationalSupport(bCond, dir));

                ret.setTranslationalStiffness(dir, getTranslationalStiffness(bCond, dir));
                ret.setRotationalStiffness(dir, getRotationalStiffness(bCond, dir));
            }

            // Group and title come only from the support-conditions properties; without them the
            // exportable keeps its defaults.
            if (props != null)
            {
                ret.SetGroupId(props.PrimaryGroup);
                ret.setTitle(props.Name);
            }

            return ret;
        }
        /// <summary>
        /// Builds a line support from the element's own curve, falling back to the first curve of
        /// the host's analytical model for walls and wall foundations; returns null when neither
        /// gives a curve.
        /// </summary>
        static IExportable createLineBoundaryExportable(BoundaryConditions bCond, Transform hostCoordinateSytem, double rotation, ESSupportConditionsProperties props)
        {
            Curve lineCurve = null;
            if (bCond.GetCurve() != null)
            {
                lineCurve = bCond.GetCurve();
            }
            else
            {
                Debug.rvt_assert(false);
                var host = DocumentHelper.getElement(bCond.Document, bCond.HostElementId);
                if (host is WallFoundation wFdn)
                {
                    var analyticalModel = wFdn.GetAnalyticalModel();
                    // Only the first curve the enumerator yields is used; the Count check keeps
                    // MoveNext and Current from being used on an empty set.
                    var curves = analyticalModel.GetCurves((AnalyticalCurveType)3);
                    var nCurves = curves.Count;
                    if (nCurves > 0)
                    {
                        var curveIterator = curves.GetEnumerator();
                        curveIterator.MoveNext();
                        lineCurve = curveIterator.Current;
                    }
                }
                else if (host is Wall wall)
                {
                    var analyticalModel = wall.GetAnalyticalModel();
                    var curves = analyticalModel.GetCurves((AnalyticalCurveType)3);
                    var nCurves = curves.Count;
                    if (nCurves > 0)
                    {
                        var curveIterator = curves.GetEnumerator();
                        curveIterator.MoveNext();
                        lineCurve = curveIterator.Current;
                    }
                }
            }

            if (lineCurve == null)
            {
                Debug.rvt_assert(false);
                return null;
            }


            var ret = new LineBoundaryElement(lineCurve, bCond);

            // Apply rotation before axis redirection
            Dictionary<BoundaryDirection, BoundaryDirection> axisRedirect = new Dictionary<BoundaryDirection, BoundaryDirection>();
            // Normal, rotation and axis remapping all depend on the host frame, so without one the
            // line element keeps its defaults and every direction maps to itself.
            if (hostCoordinateSytem != null)
            {
                ret.setNormal(hostCoordinateSytem.BasisZ);
                ret.setRotation(Utils.Units.rad2deg(rotation));
                var host = getHostElement(bCond);
                // For structural column hosts the axes are shifted one step: the element's Z
                // values go to X, X to Y and Y to Z, so a fixed Z translation is exported as a
                // fixed X translation.
                if (host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
                {
                    axisRedirect[BoundaryDirection.Z] = BoundaryDirection.X;
                    axisRedirect[BoundaryDirection.X] = BoundaryDirection.Y;
                    axisRedirect[BoundaryDirection.Y] = BoundaryDirection.Z;
                }
            }

            var directions = (BoundaryDirection[])Enum.GetValues(typeof(BoundaryDirection));
            foreach (var dir in directions)
            {
                // Directions without an entry, which is all of them for non-column hosts, map to
                // themselves.
                var redirect_dir = (axisRedirect.ContainsKey(dir)) ? axisRedirect[dir] : dir;

                ret.setTranslationalSupport(redirect_dir, hasFixedTranslationalSupport(bCond, dir));
                ret.setTranslationalStiffness(redirect_dir, getTranslationalStiffness(bCond, dir));
            }

            // A line support carries a single rotational fixity and stiffness, both taken from the
            // X rotation parameters; getRotationalStiffness only has a line-support parameter for
            // X.
            ret.setRotationalSupport(hasFixedRotationalSupport(bCond, BoundaryDirection.X));
            ret.setRotationalStiffness(getRotationalStiffness(bCond, BoundaryDirection.X));

            if (props != null)
            {
                ret.SetGroupId(props.PrimaryGroup);
                ret.setTitle(props.Name);
            }

            return ret;
        }

        /// <summary>
        /// Collects every curve of the host surface's loops of one loop kind, each flagged by
        /// isInner; returns an empty list when the host is not an AnalyticalModelSurface.
        /// </summary>
        static List<StructuralAreaBoundary> getStructuralAreaBoundaryCurves(BoundaryConditions bCond, AnalyticalLoopType loopType)
        {
            var boundaryOut = new List<StructuralAreaBoundary>();
            var analyticalSurface = bCond.HostElement as Autodesk.Revit.DB.Structure.AnalyticalModelSurface;
            if (analyticalSurface == null)
            {
                return boundaryOut;
            }

            // Null and empty loop collections both produce the empty result.
            var loops = analyticalSurface.GetLoops(loopType);
            if (loops == null || loops.Count == 0)
            {
                return boundaryOut;
            }

            // The flag is false for loop kinds 2 and 4 and true for any other kind.
            var isInner = (loopType != (AnalyticalLoopType)2) && (loopType != (AnalyticalLoopType)4);

            foreach(var loop in loops)
            {
                foreach(var curve in loop)
                {
                    boundaryOut.Add(new StructuralAreaBoundary(bCond, curve, isInner, null));
                }
            }
            return boundaryOut;
        }

        /// <summary>
        /// Reads loop kind 1 and loop kind 2 from the host's analytical surface and turns each
        /// curve into a StructuralAreaBoundary. Both lists start empty, so a host that is not an
        /// AnalyticalModelSurface yields nothing and the caller falls back to the element's own
        /// loops.
        /// </summary>
        static void getStructuralAreaBoundaryCurves(
            BoundaryConditions bCond,
            out List<StructuralAreaBoundary> outer,
            out List<StructuralAreaBoundary> inner)
        {
            outer = new List<StructuralAreaBoundary>();
            inner = new List<StructuralAreaBoundary>();

            var analyticalSurface = bCond.HostElement as Autodesk.Revit.DB.Structure.AnalyticalModelSurface;
            if (analyticalSurface == null)
            {
                return;
            }

            var loops_ext = analyticalSurface.GetLoops((AnalyticalLoopType)1);
            IList<CurveLoop> loops_int = null;
            if (loops_ext != null)
            {
                // With a single loop there is nothing to reclassify; with several, the loops are
                // tested against the surface's face geometry because some may really lie inside
                // another.
                if (loops_ext.Count > 1)
                {
                    var face = GeometryHelper.getAnalyticalModelFace(analyticalSurface);
                    if (face == null)
                    {
                        Application.Instance.logWarning("getStructuralAreaBoundaryCurves: cannot find AnalyticalModelSurface Face");
                    }
                    else
                    {
                        // When the measured split finds no inner loop, Revit's classification is
                        // kept and loops_int stays null.
                        GeometryHelper.classifyCurveLoops(loops_ext, face, out var measured_outer, out var measured_inner);
                        if (measured_inner.Count > 0)
                        {
                            Application.Instance.logWarning("getStructuralAreaBoundaryCurves(): inner loopd is clasified as External by Revit", bCond);
                            loops_ext = measured_outer;
                            loops_int = measured_inner;
                        }
                    }
                }
                foreach (var loop in loops_ext)
                {
                    foreach (var curve in loop)
                    {
                        // Curves of loops kept as kind 1 get true as the third constructor
                        // argument; curves from kind 2 loops and from reclassified loops below get
                        // false.
                        outer.Add(new StructuralAreaBoundary(bCond, curve, true, null));
                    }
                }
            }

            var loops_int_spec = analyticalSurface.GetLoops((AnalyticalLoopType)2);
            if (loops_int_spec != null)
            {
                foreach (var loop in loops_int_spec)
                {
                    foreach (var curve in loop)
                    {
                        outer.Add(new StructuralAreaBoundary(bCond, curve, false, null));
                    }
                }
            }

            if (loops_int != null)
            {
                foreach (var loop in loops_int)
                {
                    foreach (var curve in loop)
                    {
                        outer.Add(new StructuralAreaBoundary(bCond, curve, false, null));
                    }
                }
            }

        }

        /// <summary>
        /// Builds an area support from boundary curves, per-axis translational fixity, one normal
        /// stiffness taken from Z and one transverse stiffness combined from X and Y; returns null
        /// when the element has no loops of its own.
        /// </summary>
        static IExportable createAreaBoundaryExportable(BoundaryConditions bCond, Transform hostCoordinateSytem, ESSupportConditionsProperties props)
        {
            var boundary = new List<StructuralAreaBoundary>();

            // The element's own loops are required even though the analytical surface is
            // preferred, since they are the fallback below and an element without any is not
            // exported.
            var cLoops = (IList<CurveLoop>)bCond.GetLoops();
            if (cLoops.Count == 0)
            {
                Debug.rvt_assert(false);
                return null;
            }

            // Curves from the host's analytical surface are tried first because they come from the
            // generated geometry and keep the loop-kind flag per curve.
            getStructuralAreaBoundaryCurves(bCond, out var boundary_ext, out var boundary_int);

            boundary.AddRange(boundary_ext);
            boundary.AddRange(boundary_int);

            // Apparently BoundaryConditions->GetLoops() is a static value and does not work for generated surfaces like wall, floors and skylights.
            if (boundary.Count == 0)
            {
                Application.Instance.logWarning("StructuralAreaBoundary: Cannot get curve loops from analytical model. All Boundary curves will be exported as External");
                foreach (var cLoop in cLoops)
                {
                    var cLoopIt = cLoop.GetCurveLoopIterator();
                    cLoopIt.Reset();
                    while (cLoopIt.MoveNext())
                    {
                        var curve = cLoopIt.Current;
                        // Every fallback curve gets true as its flag, matching the warning that
                        // all curves are exported as external.
                        boundary.Add(new StructuralAreaBoundary(bCond, cLoopIt.Current, true, null));
                    }
                }
            }

            // The combined list, surface-derived curves or fallback curves, is handed to the area
            // element together with the source condition.
            var ret = new AreaBoundaryElement(boundary, bCond);

            if (hostCoordinateSytem != null)
            {
                ret.setNormal(hostCoordinateSytem.BasisZ);
            }

            var directions = (BoundaryDirection[])Enum.GetValues(typeof(BoundaryDirection));
            foreach (var dir in directions)
            {
                ret.setTranslationalSupport(dir, hasFixedTranslationalSupport(bCond, dir));
            }

            // Normal stiffness comes from the Z spring parameter and is null unless Z translation
            // is a spring.
            ret.setNormalStiffness(getTranslationalStiffness(bCond, BoundaryDirection.Z));

            // Transverse stiffness is the larger of the X and Y springs, or whichever one exists:
            // kX 500 and kY 200 give 500, only kY 200 gives 200, neither gives null.
            double? kS = null;
            {
                var kX = getTranslationalStiffness(bCond, BoundaryDirection.X);
                var kY = getTranslationalStiffness(bCond, BoundaryDirection.Y);
                if (kX != null && kY != null)
                {
                    kS = Math.Max((double)kX, (double)kY);
                }
                else if (kX != null)
                {
                    kS = (double)kX;
                }
                else if (kY != null)
                {
                    kS = (double)kY;
                }
            }
            ret.setTransverseStiffness(kS);

            if (props != null)
            {
                ret.SetGroupId(props.PrimaryGroup);
                ret.setTitle(props.Name);
            }

            return ret;
        }

        /// <summary>
        /// True only when the integer parameter reads 2; any other value leaves the builders
        /// without a host frame.
        /// </summary>
        public static bool usesHostCoordinateSystem(Element bCond)
        {
            var val = 0;
            bCond.readParameter((BuiltInParameter)(-1015001), out val);
            int isHost = 2;
            return val == isHost;
        }

        /// <summary>
        /// Integer values of the per-axis mode parameters, cast directly from the read value;
        /// Invalid is only produced when the read fails.
        /// </summary>
        enum SupportType
        {
            Invalid = -1,
            Fixed = 0,
            Released = 1,
            Spring = 2,
        }

        /// <summary>
        /// Maps the raw support-kind parameter to the constants above by adding one; when the read
        /// fails the result stays 0, which matches none of them.
        /// </summary>
        public static AnalyticalSupportType getBoundaryType(BoundaryConditions bCond)
        {
            AnalyticalSupportType ret = 0;

            var val = 0;
            if (bCond.readParameter((BuiltInParameter)(-1140500), out val))
            {
                ret = (AnalyticalSupportType)(val + 1);
            }

            return ret;
        }

        /// <summary>
        /// Host object of a BoundaryConditions element
        /// according to the Revit API this is always an AnalyticalModel
        /// contradicting the api-documentation, Wall, Floor, ... are handled according to the docu
        /// </summary>
        /// <param name="bCond"></param>
        /// <returns></returns>
        public static Element getHostElement(BoundaryConditions bCond)
        {
            // An analytical-model host is resolved to the element it belongs to via GetElementId;
            // any other host is returned unchanged.
            Element host = bCond.HostElement;
            Debug.rvt_assert(host is AnalyticalModel);
            if (host is AnalyticalModel)
            {
                host = DocumentHelper.getElement(bCond.Document, ((AnalyticalModel)host).GetElementId());
            }

            return host;
        }

        /// <summary>
        /// Starts from the identity frame with zero rotation and fills it by host kind: family
        /// instances use their own frame and rotation, floors use global Z as normal, walls build a
        /// frame from orientation and location curve. Returns false for other host kinds or when
        /// the family-instance helper fails.
        /// </summary>
        public static bool geHostCoordinateSystemInRevitCordinates(BoundaryConditions bCond, out Transform coordinateSystem, out double rotation)
        {
            coordinateSystem = Transform.Identity;
            rotation = 0;
            var type = getBoundaryType(bCond);

            var host = getHostElement(bCond);
            if (host is FamilyInstance)
            {
                return ElementGeometry.getFamilyInstanceCoordinateSystem((FamilyInstance)host, out coordinateSystem, out rotation);
            }
            else if (host is Floor)
            {
                Debug.rvt_assert((type == LineSupport) || (type == AreaSupport)); // Floors can only have Line or Area support conditions
                coordinateSystem.BasisZ = XYZ.BasisZ;
                return true;
            }
            else if (host is Wall)
            {
                Debug.rvt_assert((type == LineSupport) || (type == AreaSupport));
                coordinateSystem.BasisZ = ((Wall)host).Orientation.Normalize();

                var locationCurve = host.Location as LocationCurve;
                Debug.rvt_assert((locationCurve != null) && (locationCurve.Curve != null));
                if ((locationCurve != null) && (locationCurve.Curve != null))
                {
                    // X starts as the tangent of the location curve at its start, using normalized
                    // parameter 0.
                    coordinateSystem.BasisX = locationCurve.Curve.ComputeDerivatives(0, true).BasisX;
                    // Y = Z × X, then X is recomputed as Y × Z so it is exactly perpendicular to
                    // the wall normal; e.g. Z (0,-1,0) and tangent (1,0,0) give Y (0,0,1) and X
                    // (1,0,0).
                    coordinateSystem.BasisY = coordinateSystem.BasisZ.CrossProduct(coordinateSystem.BasisX).Normalize();
                    coordinateSystem.BasisX = coordinateSystem.BasisY.CrossProduct(coordinateSystem.BasisZ).Normalize();
                }
                // A wall without a usable location curve still returns true, with X and Y left
                // from the identity frame.
                return true;
            }
            else
            {
                Debug.rvt_assert(false);
            }
            return false;
        }
        /// <summary>
        /// Only Fixed counts; Released, Spring and a failed read (Invalid) all give false.
        /// </summary>
        static bool hasFixedTranslationalSupport(BoundaryConditions bCond, BoundaryDirection direction)
        {
            return getTranslationalSupportType(bCond, direction) == SupportType.Fixed;
        }
        static bool hasFixedRotationalSupport(BoundaryConditions bCond, BoundaryDirection direction)
        {
            return getRotationalSupportType(bCond, direction) == SupportType.Fixed;
        }

        /// <summary>
        /// Returns the spring stiffness in kN-based units, or null when the axis is not a spring or
        /// the parameter cannot be read. The parameter id depends on both axis and support kind,
        /// nine combinations in all.
        /// </summary>
        static double? getTranslationalStiffness(BoundaryConditions bCond, BoundaryDirection direction)
        {
            if (getTranslationalSupportType(bCond, direction) != SupportType.Spring)
            {
                return null;
            }

            var type = getBoundaryType(bCond);

            var bip = (BuiltInParameter)(-1);
            switch (direction)
            {
                case BoundaryDirection.X:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140508);
                    }
                    else if (type == LineSupport)
                    {
                        bip = (BuiltInParameter)(-1140514);
                    }
                    else if (type == AreaSupport)
                    {
                        bip = (BuiltInParameter)(-1140518);
                    }
                    break;
                case BoundaryDirection.Y:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140509);
                    }
                    else if (type == LineSupport)
                    {
                        bip = (BuiltInParameter)(-1140515);
                    }
                    else if (type == AreaSupport)
                    {
                        bip = (BuiltInParameter)(-1140519);
                    }
                    break;
                case BoundaryDirection.Z:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140510);
                    }
                    else if (type == LineSupport)
                    {
                        bip = (BuiltInParameter)(-1140516);
                    }
                    else if (type == AreaSupport)
                    {
                        bip = (BuiltInParameter)(-1140520);
                    }
                    break;
                default:
                    break;
            }

            var value = 0.0;
            var ret = bCond.readParameter(bip, out value);
            if (ret)
            {
                // The support kind picks the target unit, since point, line and area springs have
                // different dimensions.
                return convertTranslationalStiffnessValue(value, type);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Rotational counterpart: point supports have a parameter for each axis, line supports
        /// only for X and area supports none, so the missing cases return null before any read.
        /// </summary>
        static double? getRotationalStiffness(BoundaryConditions bCond, BoundaryDirection direction)
        {
            if (getRotationalSupportType(bCond, direction) != SupportType.Spring)
            {
                return null;
            }

            var type = getBoundaryType(bCond);

            var bip = (BuiltInParameter)(-1);
            switch (direction)
            {
                case BoundaryDirection.X:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140511);
                    }
                    else if (type == LineSupport)
                    {
                        bip = (BuiltInParameter)(-1140517);
                    }
                    break;
                case BoundaryDirection.Y:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140512);
                    }
                    break;
                case BoundaryDirection.Z:
                    if (type == PointSupport)
                    {
                        bip = (BuiltInParameter)(-1140513);
                    }
                    break;
                default:
                    break;
            }
            // Y and Z on a line support, and any axis on an area support, leave bip at its start
            // value of -1, which is BuiltInParameter.INVALID, so null is returned without reading.
            if (bip == BuiltInParameter.INVALID)
            {
                return null;
            }

            var value = 0.0;
            var ret = bCond.readParameter(bip, out value);
            if (ret)
            {
                var ret_val = convertRotationalStiffnessValue(value, type);
                return ret_val;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the per-axis translation mode and casts it straight into SupportType, so a read of
        /// 0 becomes Fixed and a read of 2 becomes Spring.
        /// </summary>
        static SupportType getTranslationalSupportType(BoundaryConditions bCond, BoundaryDirection direction)
        {
            var bip = (BuiltInParameter)(-1);
            switch (direction)
            {
                case BoundaryDirection.X:
                    bip = (BuiltInParameter)(-1140502);
                    break;
                case BoundaryDirection.Y:
                    bip = (BuiltInParameter)(-1140503);
                    break;
                case BoundaryDirection.Z:
                    bip = (BuiltInParameter)(-1140504);
                    break;
                default:
                    break;
            }

            var val = 0;
            var ret = bCond.readParameter(bip, out val);
            if (!ret)
            {
                return SupportType.Invalid;
            }
            return (SupportType)val;
        }

        /// <summary>
        /// Same mapping for the rotation modes, using each axis's rotational parameter.
        /// </summary>
        static SupportType getRotationalSupportType(BoundaryConditions bCond, BoundaryDirection direction)
        {
            var bip = (BuiltInParameter)(-1);
            switch (direction)
            {
                case BoundaryDirection.X:
                    bip = (BuiltInParameter)(-1140505);
                    break;
                case BoundaryDirection.Y:
                    bip = (BuiltInParameter)(-1140506);
                    break;
                case BoundaryDirection.Z:
                    bip = (BuiltInParameter)(-1140507);
                    break;
                default:
                    break;
            }

            var val = 0;
            var ret = bCond.readParameter(bip, out val);
            if (!ret)
            {
                return SupportType.Invalid;
            }
            return (SupportType)val;
        }
        /// <summary>
        /// Converts from Revit internal units to a kN-based unit matching the support's dimension:
        /// per meter for points, per square meter for lines, per cubic meter for areas.
        /// </summary>
        static double convertTranslationalStiffnessValue(double value, AnalyticalSupportType type)
        {
            var ut = new ForgeTypeId();
            switch (type)
            {
                case PointSupport:
                    ut = UnitTypeId.KilonewtonsPerMeter;
                    break;
                case LineSupport:
                    ut = UnitTypeId.KilonewtonsPerSquareMeter;
                    break;
                case AreaSupport:
                    ut = UnitTypeId.KilonewtonsPerCubicMeter;
                    break;
                default:
                    break;
            }
            return UnitUtils.ConvertFromInternalUnits(value, ut);
        }
        /// <summary>
        /// Converts to kN·m per degree (per meter as well for lines) and multiplies by 180/π to get
        /// a value per radian: 1 kN·m/deg becomes about 57.3 kN·m/rad. Area supports return the
        /// value unconverted.
        /// </summary>
        static double convertRotationalStiffnessValue(double value, AnalyticalSupportType type)
        {
            var ret = value;
            switch (type)
            {
                case PointSupport:
                    ret = UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.KilonewtonMetersPerDegree);
                    ret *= 180 / Math.PI;
                    break;
                case LineSupport:
                    ret = UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.KilonewtonMetersPerDegreePerMeter);
                    ret *= 180 / Math.PI;
                    break;
                case AreaSupport:
                    Debug.rvt_assert(false);
                    break;
                default:
                    break;
            }

            return ret;
        }
    }
}

/*
 * Turns a tendon duct model curve into exportables: a geometric axis for a straight line, circle
 * or arc, followed by a tendon duct record with part number, prestress settings and stations. One
 * shared instance keeps the current document, a property manager and the set of part numbers
 * already claimed. Init must run first and resets that state. Acknowledge should then be called
 * for the ducts, so that createExportables can skip claimed numbers when it gives an unnumbered
 * duct the next free part number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.Exportables;
using System.Collections;
using Arc = Autodesk.Revit.DB.Arc;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Singleton class producing tendon ducts.
    /// IMPORTANT: Always call Init after getting the instance!
    /// </summary>
    class TendonDuctExportManager
    {
        private static TendonDuctExportManager _instance;
        /// <summary>
        /// Part numbers registered by Acknowledge. Auto-numbering skips these, and the largest one
        /// also decides the axis name format.
        /// </summary>
        private SortedSet<int> _knownTendonNumbers = new SortedSet<int>();
        private Document _currentDoc = null;
        private PropertyManager _propertyManager = null;
        /// <summary>
        /// Last auto-assigned number. It is incremented before use, so the first automatic number
        /// is 1 unless 1 is already claimed.
        /// </summary>
        private int _tendonNumber; //runner number will be increased only if there is no existing one in User or doc.

        public static TendonDuctExportManager Instance
        {
            get { return _instance ?? (_instance = new TendonDuctExportManager()); }
        }

        private TendonDuctExportManager()
        {
        }

        /// <summary>
        /// State is cleared before the null check. A call with a null doc therefore leaves the
        /// manager uninitialised, and createExportables then returns empty lists.
        /// </summary>
        public void Init(Document doc, PropertyManager propertyManager)
        {
            _currentDoc = null;
            _propertyManager = null;
            _tendonNumber = 0;
            _knownTendonNumbers.Clear();

            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            _currentDoc = doc;
            _propertyManager = propertyManager;

            if (_propertyManager == null)
            {
                _propertyManager = new PropertyManager(doc);
            }
        }

        /// <summary>
        /// Ducts without tendon duct properties, or with a part number of zero or less, are
        /// ignored. SortedSet.Add returns false for a repeat, so a duplicate number triggers the
        /// debug assertion.
        /// </summary>
        public void Acknowledge(ModelCurve tendonCurve)
        {
            var props = _propertyManager.getProperties(tendonCurve) as ESTendonDuctProperties;
            if (props == null) { return; }

            if (props.PartNumber > 0)
            {
                BrareRio.Debug.rvt_assert(_knownTendonNumbers.Add(props.PartNumber), "Double defined Number for Tendon Duct! Part number is " + props.PartNumber);
            }
        }

        public IList<IExportable> createExportables(ModelCurve tendon_duct_modelcurve)
        {
            List<IExportable> result_list = new List<IExportable>();

            Curve curve = tendon_duct_modelcurve?.GeometryCurve;
            // A missing curve or a missing Init gives an empty list instead of an exception.
            if (null == curve || null == _currentDoc || null == _propertyManager)
            {
                return result_list;
            }

            // The document check compares titles only.
            if (tendon_duct_modelcurve.Document.Title != _currentDoc.Title)
            {
                throw new Exception("TendonDuctExportManager is used before correctly initialized!");
            }

            ESTendonDuctProperties tendon_props = _propertyManager.getProperties(tendon_duct_modelcurve) as ESTendonDuctProperties;

            if (tendon_props == null)
            {
                // When there are no properties, a default ESTendonDuctProperties object is used,
                // so the rest of the method still runs.
                tendon_props = new ESTendonDuctProperties();
            }

            int part_number = tendon_props.PartNumber;

            // Example: with claimed numbers {1,2,5} and the runner at 0, successive unnumbered
            // ducts get 3, 4 and then 6.
            if (part_number <= 0)
            {
                do
                {
                    ++_tendonNumber;
                } while (_knownTendonNumbers.Contains(_tendonNumber));

                part_number = _tendonNumber;
            }
            // Three hex digits reach at most FFF (4095), hence the limit of 4096.
            BrareRio.Debug.rvt_assert(part_number < 4096, "Create Exportables: Tendon Duct Part Number excceeds max processible value!");
            // Decimal is used only when this number and the largest acknowledged number are both
            // below 999, because LastOrDefault on the sorted set gives the maximum, or 0 when the
            // set is empty. For example, 42 with a maximum of 100 becomes "T042", while 42 with a
            // maximum of 1200 becomes "T02A".
            string axisName = part_number < 999 && _knownTendonNumbers.LastOrDefault() < 999 ?
                        String.Format("T{0:000}", part_number) : // Decimal format for backwards compatibility of sbs file
                        String.Format("T{0:X3}", part_number); // starting from version 2017, decimal format up to 999 tendons is supported


            GeometricAxis axis = null;
            switch (curve)
            {
                // For Tendons, only straight lines are sufficient, because layout curves will be exploded into straight segments.
                // Therefore as an acceptable simplification, use a straight line between start and end.
                case Line _:
                    axis = GeometricAxis.FromStraight(tendon_duct_modelcurve, axisName, curve.GetEndPoint(0), curve.GetEndPoint(1));
                    break;

                // Tendon Ducts as circle or arc
                case Arc arc:
                    // A full circle is exported with its centre, radius and the Z axis as normal.
                    // Any other arc is exported by its end points and centre. Other curve types
                    // get no axis, but the duct exportable is still created.
                    if (CurveGeometryHelper.isCircle(arc))
                    {
                        axis = GeometricAxis.FromCircle(tendon_duct_modelcurve, axisName, arc.Center, XYZ.BasisZ, arc.Radius);
                    }
                    else
                    {
                        axis = GeometricAxis.FromArc(tendon_duct_modelcurve, axisName, arc.GetEndPoint(0), arc.GetEndPoint(1), arc.Center);
                    }
                    break;

                    // No layout curves are taken into account.
            }

            if (axis != null)
            {
                axis.AxisType = GeometricAxis.AxisTypeValue.TEND;
                result_list.Add(axis);
            }

            // Create Tendon Duct Exportable
            var tendon_ex = new TendonDuctExportable(tendon_duct_modelcurve)
            {
                ElementIdentifier = ElementIdentifier.create(tendon_duct_modelcurve),
                IdNumber = part_number,
                Designation = tendon_props.Designation,
                AxisName = axisName,
                PrestressingSystemId = tendon_props.PrestressingSystem,
                Loadcase = tendon_props.LoadCase,
                TendonGeometry = tendon_props.TendonGeometry,
                CentreDistanceFromTopEdge = tendon_props.DistanceTop,
                CentreDistanceFromBaseEdge = tendon_props.DistanceBottom,
                StraigtPartLengthAtTop = tendon_props.StraightLength,
                DisplacementSectionLength = tendon_props.TransitionLength,

                ConstructionStageApplication = tendon_props.ConstructionStageApplication,
                ConstructionStageGrouting = tendon_props.ConstructionStageGrouting                                                        
            };

            switch (tendon_props.PrestressDirection)
            {
                case ESTendonDuctProperties.PrestressKind.FromStart:
                    tendon_ex.PrestressingKind = TendonDuctExportable.PrestressingKindValue.LE;
                    break;
                case ESTendonDuctProperties.PrestressKind.FromEnd:
                    tendon_ex.PrestressingKind = TendonDuctExportable.PrestressingKindValue.RI;
                    break;
                case ESTendonDuctProperties.PrestressKind.StartEnd:
                    tendon_ex.PrestressingKind = TendonDuctExportable.PrestressingKindValue.LERI;
                    break;
                case ESTendonDuctProperties.PrestressKind.EndStart:
                    tendon_ex.PrestressingKind = TendonDuctExportable.PrestressingKindValue.RILE;
                    break;
            }

            // TensionReleasePrestressingSlip maps to step flags 0x0F. Every other procedure maps
            // to 0x09.
            tendon_ex.PrestressingProcedure = (TendonDuctExportable.PrestressingProcedureStep) (tendon_props.JackingProcedure == ESTendonDuctProperties.PrestressingProcedure.TensionReleasePrestressingSlip ? 0x0F : 0x09);

            tendon_ex.PrestressingStressLimits = (TendonDuctExportable.PrestressingStressLimitsMode) (tendon_props.PrestressCalcMethod == ESTendonDuctProperties.PrestressCalcMethodKind.AccordingToStressesByTension ? 1 : 0);

            // PrestressCalcParameters must hold at least two values: index 0 gives the maximum
            // stressing force and index 1 the mean prestress force.
            tendon_ex.MaxStressingForce = tendon_props.PrestressCalcParameters[0];

            tendon_ex.MeanPrestressForce = tendon_props.PrestressCalcParameters[1];

            // Stations are read through the application's Revit document, not through _currentDoc.
            List<ESTendonDuctStation> currentStations = TendonDuctBusiness.GetCurrentTendonDuctStations(BrareRio.Application.Instance.RevitDocument, tendon_duct_modelcurve);
            // Inactive stations are dropped, except the first and last, which are compared by
            // reference and always kept.
            currentStations.RemoveAll(s => !s.IsActive && (object)s != currentStations.First() && (object)s != currentStations.Last());

            // With geometry 1, every station uses DistanceTop and bit 1. Otherwise each station
            // uses its own axis edge distance and bit 2. DZS, DL and DR are set only for geometry
            // 2, and straight lengths under 0.001 are left empty.
            tendon_ex.Stations = currentStations.Select(s => new TendonDuctExportable.Station()
            {
                WhatBit = tendon_props.TendonGeometry == 1 ? 1 : 2,
                S = s.Location,
                ZS = tendon_props.TendonGeometry == 1 ? tendon_props.DistanceTop : s.AxisEdgeDistance,
                DZS = tendon_props.TendonGeometry == 2 && s.InclinationHasValue ? 0 : (double?)null,
                DL = tendon_props.TendonGeometry == 2 && s.StraightLeft >= 0.001 ? s.StraightLeft : (double?)null,
                DR = tendon_props.TendonGeometry == 2 && s.StraightRight >= 0.001 ? s.StraightRight : (double?)null
            }).ToArray();

            // Assign What Bits
            int firstBits = 0x04;
            // The end stations get their own bits: start 0x04 and end 0x08. For geometry 1, 0x01
            // is added when the marking element id lies strictly between 1 and int.MaxValue. Any
            // other geometry adds 0x02, giving 0x06 and 0x0A.
            int lastBits = 0x08;

            if(tendon_ex.TendonGeometry == 1)
            {
                if(currentStations.First().MarkingElementId > 1 && currentStations.First().MarkingElementId < int.MaxValue)
                {
                    firstBits |= 0x01;
                }
                if(currentStations.Last().MarkingElementId > 1 && currentStations.Last().MarkingElementId < int.MaxValue)
                {
                    lastBits |= 0x01;
                }     
            }
            else
            {
                firstBits |= 0x02;
                lastBits |= 0x02;
            }

            // At least one station is required, because First() and index 0 throw on an empty
            // list. With a single station, the end bits overwrite the start bits.
            tendon_ex.Stations[0].WhatBit = firstBits;
            int lastIdx = tendon_ex.Stations.Count() - 1;
            tendon_ex.Stations[lastIdx].WhatBit = lastBits;

            result_list.Add(tendon_ex);

            return result_list;
        }
    }
}

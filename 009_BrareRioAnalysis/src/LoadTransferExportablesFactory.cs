/*
 * Turns the support forces of an upper subsystem's analysis into vertical point and line loads on
 * the connectors it shares with the lower subsystem. The public entry derives a results folder
 * from the main system path, opens the upper subsystem's database and keeps standard load cases
 * that have no design target. It then reads their support forces and passes them to the overload.
 * The overload sums forces per load case and element GUID, zeroes small ones and rescales the
 * rest, and adds element self weight in the self-weight case. It splits each element's vertical
 * force over shared connectors and logs acting against applied totals per load case.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Text;


namespace BrareRio.Analysis
{
    /// <summary>
    /// Instances keep only the three constructor arguments and FilterThreshold; each call to the
    /// overload builds its own self-weight cache, so calls share no results.
    /// </summary>
    public class LoadTransferExportablesFactory
    {
        private readonly Document _doc;
        private readonly BuildingGraph _bgraph;
        private readonly BrareRio.DB.SystemConverter _system_converter;

        /// <summary>
        /// Threshold value 0..1.0 when forces below relative value are filtered
        /// </summary>
        public double FilterThreshold { get; set; } = 0.001;

        public LoadTransferExportablesFactory
        (
            Document doc,
            BuildingGraph bgraph,
            BrareRio.DB.SystemConverter systemConverter
        )
        {
            // Any of the three dependencies being null fails construction before a field is
            // assigned.
            if (doc == null || bgraph == null || systemConverter == null)
            {
                throw new System.ArgumentNullException();
            }

            _doc = doc;
            _bgraph = bgraph;
            _system_converter = systemConverter;
        }

        /// <summary>
        /// Converts analysis results / forces from the upper subsystem into
        /// forces acting on the lower subsystem.
        /// </summary>
        public ICollection<IExportable> CreateExportables
        (
            FEASubsystemManager subsystem_manager,
            string subsystem_name
        )
        {
            // Stays empty when the name matches no subsystem or nothing lies above it, so the
            // caller receives an empty collection rather than null.
            ICollection<IExportable> exportables = new List<IExportable>();
            var lower_subsystem = subsystem_manager.GetSubsystemByName(subsystem_name);
            if (lower_subsystem == null)
            {
                return exportables;
            }
            // Forces flow downward only: the upper neighbour supplies the support forces that
            // become loads on the named subsystem.
            var upper_subsystem = subsystem_manager.GetNextUpperSubsystem(lower_subsystem);
            if (upper_subsystem == null)
            {
                return exportables;
            }


            var main_cdb_pathname = BrareRio.Application.Instance.MainSystemPathName(_doc);
            // The folder sits next to the main file and is named after it, e.g. a main file
            // dir\house.cdb gives dir\house_subsystems\, and each subsystem's database is opened
            // there under its own name.
            var analysis_path = System.IO.Path.GetDirectoryName(main_cdb_pathname)
                + "\\"
                + System.IO.Path.GetFileNameWithoutExtension(main_cdb_pathname)
                + "_subsystems\\";

            BrareRio.DB.ICdb upper_cdb = null;
            try
            {
                upper_cdb = new BrareRio.DB.FileCdb();
                // A failed open returns a fresh empty list; the finally block still disposes the
                // database.
                if (upper_cdb.open(analysis_path + upper_subsystem.Name) != BrareRio.DB.CdbError.NoError)
                {
                    return new List<IExportable>();
                }

                // Without a conversion transform the identity is used, so result coordinates are
                // left as they are; the basis vectors and origin are passed as separate component
                // arrays.
                var systemTransform = _system_converter.TransformFromCdb ?? Transform.Identity;
                var upperModel = new BrareRio.Analysis.Data.AnalysisModel(upper_cdb.Index);
                upperModel.SetTransformation(new double[] { systemTransform.BasisX.X, systemTransform.BasisX.Y, systemTransform.BasisX.Z },
                    new double[] { systemTransform.BasisY.X, systemTransform.BasisY.Y, systemTransform.BasisY.Z },
                    new double[] { systemTransform.BasisZ.X, systemTransform.BasisZ.Y, systemTransform.BasisZ.Z },
                    new double[] { systemTransform.Origin.X, systemTransform.Origin.Y, systemTransform.Origin.Z });

                // available load cases and (auto-detected) factor self weight
                var lcs = upperModel.Result.GetLoadCases()
                    .Where((li) => li.DesignTarget == BrareRio.Analysis.Data.Info.LoadCase.DesignTargetEnum.DESIGIN_NONE
                    && li.Type == BrareRio.Analysis.Data.Info.LoadCase.TypeEnum.STANDARD);
                // The self-weight case is the first kept case whose dead-load factor magnitude
                // exceeds 0.001; it is 0 when none does, and the overload then skips its separate
                // self-weight pass, which needs a positive number.
                var self_weight_id = lcs.FirstOrDefault((lc) => Math.Abs(lc.FactorDeadLoad) > 0.001)?.Id ?? 0;

                var input_forces = upperModel.Result.GetSupportForces(lcs.Select((li) => li.Id), BrareRio.Analysis.Data.ForceType.ALL)
                    .OrderBy((fi) => fi.LoadCaseId);
                // No number map is passed, so upper load case ids are matched directly against
                // Revit load case numbers.
                exportables = CreateExportables(upper_subsystem, lower_subsystem, input_forces, self_weight_id, null);
                return exportables;
            }
            catch
            {
                // Any exception while reading results is logged and swallowed, and the method
                // falls through to return the still empty collection.
                BrareRio.Application.Instance.logError("Subsystems: no analysis results found for upper subsystem: " + upper_subsystem.Name);
            }
            finally
            {
                // Runs on every path, including the early return, so the upper database is always
                // released.
                upper_cdb?.Dispose();
            }
            return exportables;
        }






        /// <summary>
        /// Converts analysis results / forces from the upper subsystem into
        /// forces acting on the lower subsystem.
        /// </summary>
        /// <param name="upper_subsystem">Upper subsystem from which the forces originate.</param>
        /// <param name="active_subsystem">Lower subsystem to which forces are exported.</param>
        /// <param name="input_forces">Forces from upper analysis, parameter created from ...Results.GetSupportForces().</param>
        /// <param name="lc_selfweight">Number of the self weight load case of the upper analysis.</param>
        /// <param name="lc_numbers_map">(optional) old_load_case_number -> new_load_case_number</param>
        /// <returns></returns>
        public ICollection<IExportable> CreateExportables
        (
            FEASubsystem upper_subsystem,
            FEASubsystem active_subsystem,
            IEnumerable<BrareRio.Analysis.Data.SupportForce> input_forces,
            int lc_selfweight,
            IDictionary<int, int> lc_numbers_map = null
        )
        {
            ICollection<IExportable> output_exportables = new List<IExportable>();
            // Each log row later pairs the acting total (summed upper PZ after filtering, without
            // self weight) with the applied total actually distributed onto connectors.
            var log_append = new System.Text.StringBuilder();
            log_append.AppendFormat("Transferring Loads from subsystem {0} to subsystem {1}:\n", upper_subsystem.Name, active_subsystem.Name);
            log_append.AppendFormat("\tLC   Acting [kN]  Applied [kN]\n");

            // Maps Revit load case number to load case; DistinctBy keeps one case per number so
            // ToDictionary cannot fail on duplicate numbers.
            var load_cases = System.Linq.Enumerable.ToDictionary(BrareRio.CollectionExtensions.DistinctBy(new FilteredElementCollector(_doc)
                .OfClass(typeof(Autodesk.Revit.DB.Structure.LoadCase))
                .Select((e) => e as Autodesk.Revit.DB.Structure.LoadCase), (lc) => lc.Number), (lc) => lc.Number);

            // The collector's constructor loads the material and cross-section tables from the
            // working database and throws if that database is missing.
            SelfWeightCollector selfWeightCollector = new SelfWeightCollector(_doc, _bgraph);
            // Elements whose weight was added in the force loop are recorded here so the later
            // self-weight pass does not add them twice.
            SortedSet<ElementId> upper_model_treated_elements = new SortedSet<ElementId>();

            // The self-weight number is mapped like the forces, so the comparison in the loop uses
            // the same numbering.
            if (lc_numbers_map != null && lc_numbers_map.ContainsKey(lc_selfweight))
            {
                lc_selfweight = lc_numbers_map[lc_selfweight];
            }

            // 1) collect distinct connectors
            HashSet<int> lower_model_connector_ids = GetAllConnectorIds(active_subsystem);

            // 2) get forces for each load case and Guid, sum it up
            var forcesPerLcAndGuid = CollectForcesPerLoadCaseAndGuid(input_forces, lc_numbers_map);

            // 3) for each load case, construct acting forces
            foreach (var lc_rows in forcesPerLcAndGuid)
            {
                // Force groups whose case has no Revit load case are skipped entirely and produce
                // no log row.
                if (!load_cases.ContainsKey(lc_rows.Key))
                {
                    continue;
                }

                int lc_number = lc_rows.Key;
                Autodesk.Revit.DB.Structure.LoadCase load_case = load_cases[lc_number];
                double sum = 0;

                foreach (var row in lc_rows.Value)
                {
                    // The row key is the GUID string from the support force, used here as the
                    // element's unique id.
                    Autodesk.Revit.DB.Element supportingElement = _doc.GetElement(row.Key);
                    if (supportingElement == null)
                    {
                        continue;
                    }

                    LoadTransferForceResultant forceResultant = row.Value;

                    // add self-weight of the supporting element
                    double selfWeight = 0;
                    // Weight is added only in the self-weight case, once per element, since each
                    // element appears once per case.
                    if (lc_number == lc_selfweight)
                    {
                        selfWeight = selfWeightCollector.WeightOf(supportingElement.Id);
                        upper_model_treated_elements.Add(supportingElement.Id);
                    }

                    // create output for each (common) connector: distribute force on connectors proportional to factors
                    foreach (var common_connector in GetCommonFactoredConnectors(supportingElement, lower_model_connector_ids))
                    {
                        if (!lower_model_connector_ids.Contains(common_connector.Connector.UniqueId))
                        {
                            continue;
                        }

                        // Element force plus own weight, times the connector's normalized share;
                        // e.g. PZ 10, weight 2 and share 0.25 give 3.
                        double PZ = (forceResultant.PZ + selfWeight) * common_connector.FactorPZ;
                        // Values with magnitude up to 0.001 create no load and are not counted in
                        // the applied total.
                        if (Math.Abs(PZ) > 0.001) // filter really small forces
                        {
                            IExportable ie = CreateLoadAt(load_case, PZ, common_connector.Connector);
                            if (ie != null)
                            {
                                output_exportables.Add(ie);
                            }

                            sum += PZ;
                        }
                    }
                }


                // The acting column excludes self weight, so in the self-weight case it differs
                // from the applied column by the weights added.
                double acting = lc_rows.Value.Sum((fi) => fi.Value.PZ);
                log_append.AppendFormat("\t{0}:  \t{1:F2}  \t{2:F2}\n", load_case.Number, acting, sum);
            }


            // 4) process selfweight of unknown (not in input forces) supporting elements by their bgraph-connector factors
            // => calculate self weight*factor and create output forces
            if (lc_selfweight > 0 && load_cases.ContainsKey(lc_selfweight))
            {
                var load_case = load_cases[lc_selfweight];
                double sum = 0;

                foreach (var supportingElementId in upper_subsystem.SupportingElements)
                {
                    if (upper_model_treated_elements.Contains(supportingElementId))
                    {
                        continue; // treated already
                    }

                    var supportingElement = _doc.GetElement(supportingElementId);
                    foreach (var common_connector in GetCommonFactoredConnectors(supportingElement, lower_model_connector_ids))
                    {
                        // The cached weight is reused for each connector, so repeated lookups cost
                        // only a dictionary access.
                        double selfWeight = selfWeightCollector.WeightOf(supportingElementId);
                        double PZ = selfWeight * common_connector.FactorPZ;
                        // The threshold is a hundred times lower than in the force loop, so small
                        // self-weight portions are still exported.
                        if (Math.Abs(PZ) > 0.00001) // allow smaller loads
                        {
                            IExportable ie = CreateLoadAt(load_case, PZ, common_connector.Connector);
                            if (ie != null)
                            {
                                output_exportables.Add(ie);
                            }
                            sum += PZ;
                        }
                    }
                }


                // A row is written only for a positive total, with acting shown as 0 because these
                // loads come from weights alone.
                if (sum > 0.00001)
                {
                    log_append.AppendFormat("\t{0}:  \t{1:F2}  \t{2:F2}\n", load_case.Number, 0.0, sum);
                }
            }


            // Everything for one call is logged as a single message.
            BrareRio.Application.Instance.logMessage(log_append.ToString());

            return output_exportables;
        }

        /// <summary>
        /// Creates Exportable Punctual- or LineLoad at the given position for the given load case,
        /// depending on the type of the distribution objects.
        /// </summary>
        private IExportable CreateLoadAt
        (
            Autodesk.Revit.DB.Structure.LoadCase lc,
            double PZ,
            BuildingGraph.Connector c
        )
        {
            IExportable result = null;
            // A line connector receives the total spread evenly over its length in meters, with
            // the sign flipped so positive PZ acts in negative Z; e.g. PZ 12 on a 4 m line gives
            // −3 per meter at both ends.
            if (c is BuildingGraph.ConnectorLinear)
            {
                var connector_line = c as BuildingGraph.ConnectorLinear;
                var length_meters = BrareRio.Utils.Units.fromInternal(connector_line.Geometry.Length, UnitTypeId.Meters);
                result = new BrareRio.Analysis.Export.SubsystemActingLineLoad(null, lc, connector_line.Geometry)
                {
                    ForceStart = new XYZ(0, 0, (-PZ) / length_meters),
                    ForceEnd = new XYZ(0, 0, (-PZ / length_meters))
                };
            }
            else if (c is BuildingGraph.ConnectorPoint)
            {
                var connector_point = c as BuildingGraph.ConnectorPoint;
                // A point connector receives the full force, again as negative Z, at the
                // connector's coordinate.
                result = new BrareRio.Analysis.Export.SubsystemActingPointLoad(null, lc)
                {
                    Force = new XYZ(0, 0, -PZ),
                    Location = connector_point.Geometry.Coord
                };
            }
            // Null for any other connector kind; callers then add no load.
            return result;
        }

        /// <summary>
        /// Sums up all forces' P-components grouped/distincted by load case and source element.
        /// 
        /// The corresponding type is LoadTransferForceResultant, load cases are identified by their load case number.
        /// </summary>
        private Dictionary<int, Dictionary<string, LoadTransferForceResultant>> CollectForcesPerLoadCaseAndGuid
        (
            IEnumerable<BrareRio.Analysis.Data.SupportForce> forces,
            IDictionary<int, int> numbers_map = null
        )
        {
            var result_per_lc = new Dictionary<int, Dictionary<string, LoadTransferForceResultant>>();

            foreach (var fi in forces)
            {
                // Rows without a GUID cannot be grouped by element, so they are asserted and
                // dropped.
                if (string.IsNullOrEmpty(fi.Guid))
                {
                    BrareRio.Debug.rvt_assert(false, "Guid not given in Support Force");
                    continue;
                }

                int lc_id = fi.LoadCaseId;
                // With a map, load cases missing from it are dropped and the rest renumbered;
                // without one, ids are kept.
                if (numbers_map != null)
                {
                    if (!numbers_map.ContainsKey(lc_id))
                    {
                        continue;
                    }

                    lc_id = numbers_map[lc_id];
                }

                // Entries are created on first use, so rows sharing a load case and GUID
                // accumulate into one resultant.
                var result_for_lc = result_per_lc.GetOrCreate(lc_id);
                var res = result_for_lc.GetOrCreate(fi.Guid);
                res.PX += fi.PX;
                res.PY += fi.PY;
                res.PZ += fi.PZ;
                // The kind marker reflects the last row summed into this resultant.
                res.SourceElement = fi is BrareRio.Analysis.Data.SupportPointForces ? 'P' : 'L';
            }


            // filter out small loads per load case and scale the remaining ones to keep the sum
            var log_append = new System.Text.StringBuilder();
            foreach (var lc_rows in result_per_lc)
            {
                // Each inner dictionary holds at least one entry, since it is only created when a
                // row is added.
                double fmax = lc_rows.Value.Max((it) => Math.Abs(it.Value.PZ));
                // The threshold is FilterThreshold times the largest magnitude, clamped to
                // 0.01..1.0; with the default 0.001, fmax 500 gives 0.5, fmax 5 gives 0.01 and
                // fmax 5000 gives 1.0.
                double thresh = Math.Min(1.0, Math.Max(FilterThreshold * fmax, 0.01));
                double sum = lc_rows.Value.Sum((it) => it.Value.PZ);
                // Sum of the forces that fall below the threshold and will be zeroed.
                double sum_filtered = lc_rows.Value.Sum((it) => Math.Abs(it.Value.PZ) < thresh ? it.Value.PZ : 0.0);
                // If the dropped part totals 0.001 or less, no force is changed, small ones
                // included, and no log row is written.
                if (Math.Abs(sum_filtered) > 0.001)
                {
                    double mult_factor = 1.0;
                    if (Math.Abs(sum - sum_filtered) > 0.001)
                    {
                        // Rescales the kept forces so the case total is preserved; e.g. sum 100
                        // with 0.5 dropped scales the remaining 99.5 by 100/99.5.
                        mult_factor = sum / (sum - sum_filtered);
                    }
                    foreach (var row in lc_rows.Value)
                    {
                        var data = row.Value;
                        // Only PZ is filtered and scaled; PX and PY keep their summed values.
                        data.PZ *= Math.Abs(data.PZ) < thresh ? 0.0 : mult_factor;
                    }

                    log_append.AppendFormat("\tLC {0}: filtered out loads below threshold of {1} kN\n", lc_rows.Key, thresh);
                }
            }
            if (log_append.Length > 0)
            {
                BrareRio.Application.Instance.logMessage("CollectForcesPerLoadCaseAndGuid:\n" + log_append.ToString());
            }


            return result_per_lc;
        }


        private class ActingFactor
        {
            public int ConnectorId;
            public double Factor;
        }

        private class ActingForces
        {
            public Autodesk.Revit.DB.ElementId MemberSelfWeight = Autodesk.Revit.DB.ElementId.InvalidElementId;
            public double FactorSelfWeight;
            public System.Collections.Generic.List<LoadTransferExportablesFactory.ActingFactor> Factors = new System.Collections.Generic.List<LoadTransferExportablesFactory.ActingFactor>();
        }




        /// <summary>
        /// For some element, gathers all connectors whose UIDs are also in the given HashSet.
        /// Returns a list of unique connectors with a distpatched force factor.
        /// </summary>
        /// <returns></returns>
        private List<FactoredConnector> GetCommonFactoredConnectors
        (
            Autodesk.Revit.DB.Element supporting_element,
            HashSet<int> subsystem_connector_ids
        )
        {
            var result = new List<FactoredConnector>();

            // Elements absent from the graph get no connectors, so no load reaches the lower
            // subsystem through them.
            BuildingGraph.Node node = _bgraph.FindNode(supporting_element);
            if (node == null)
            {
                return result;
            }
            // Linear connectors register their structural element id and negated end point ids
            // here; later connectors whose UniqueId equals an entry are skipped.
            HashSet<int> relationsConnectorIds = new HashSet<int>();



            // get common linear connectors, REMARK: the structural forces to be redistributed
            foreach (var relation in node.Relations)
            {
                foreach (var connector in relation.Connectors)
                {
                    if (!subsystem_connector_ids.Contains(connector.UniqueId))
                    {
                        continue;
                    }
                    if (relationsConnectorIds.Contains(connector.UniqueId))
                    {
                        continue;
                    }

                    // Lines are gathered in a pass before points, so their entries exist before
                    // any point connector is checked.
                    if (!(connector is BuildingGraph.ConnectorLinear))
                    {
                        continue;
                    }

                    var connLin = connector as BuildingGraph.ConnectorLinear;
                    result.Add(new FactoredConnector() 
                    {
                        FactorPZ = connLin.Geometry.Length,
                        Connector = connLin });
                    relationsConnectorIds.Add(connLin.StructuralElementId);
                    relationsConnectorIds.Add(-connLin.StartPointId);
                    relationsConnectorIds.Add(-connLin.EndPointId);
                }
            }

            // get common connector points
            foreach (var relation in node.Relations)
            {
                foreach (var connector in relation.Connectors)
                {
                    if (!subsystem_connector_ids.Contains(connector.UniqueId))
                    {
                        continue;
                    }
                    if (relationsConnectorIds.Contains(connector.UniqueId))
                    {
                        continue;
                    }

                    if (!(connector is BuildingGraph.ConnectorPoint))
                    {
                        continue;
                    }

                    var connPnt = connector as BuildingGraph.ConnectorPoint;
                    result.Add(new FactoredConnector()
                    {
                        FactorPZ = 1.0,
                        Connector = connPnt
                    });
                    relationsConnectorIds.Add(-connPnt.StructuralElementId);
                }
            }

            // normalize factors
            var sum = result.Sum((ci) => ci.FactorPZ);
            foreach (var ci in result)
            {
                ci.FactorPZ /= sum;
            }

            return result;
        }



        /// <summary>
        /// Collects the unique ids of all connectors of the subsystem's elements and supporting elements.
        /// </summary>
        private HashSet<int> GetAllConnectorIds
        (
            FEASubsystem subsystem
        )
        {
            var result = new HashSet<int>();
            var ids_all = subsystem.Elements;
            ids_all.AddRange(subsystem.SupportingElements);
            // The result is the union of the connector UniqueIds over every relation of the graph
            // nodes found for the elements and supporting elements.
            foreach (var node in _bgraph.FindNodes(ids_all))
            {
                foreach (var relation in node.Relations)
                {
                    foreach (var connector in relation.Connectors)
                    {
                        result.Add(connector.UniqueId);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Computes and caches the self-weight of structural elements.
        /// </summary>
        private class SelfWeightCollector
        {
            private Document _document;
            private BuildingGraph _bgraph;
            private BrareRio.Analysis.Data.MaterialDictionary _materials;
            private BrareRio.Analysis.Data.CrossSectionDictionary _sections;
            private Dictionary<ElementId, double> _element_weights = new Dictionary<ElementId, double>();

            public SelfWeightCollector
            (
                Document doc,
                BuildingGraph bgraph
            )
            {
                _document = doc;
                _bgraph = bgraph;
                // The working database supplies the material and cross-section tables; without it
                // no weight can be computed, so construction throws.
                var db = BrareRio.DB.BrarerioDB.Instance(_document).Work;
                if (db == null)
                {
                    throw new System.ArgumentNullException("sdb not initialized");
                }

                _materials = BrareRio.Analysis.Data.MaterialDictionary.CreateFromCdb(db.Index);
                _sections = BrareRio.Analysis.Data.CrossSectionDictionary.CreateFromCdb(db.Index);
            }

            public void Clear()
            {
                _element_weights.Clear();
            }

            /// <summary>
            /// Total of the weights cached so far, i.e. only of elements already queried.
            /// </summary>
            public double GetTotalWeight()
            {
                return _element_weights.Sum((it) => it.Value);
            }

            public double WeightOf
            (
                ElementId e_id
            )
            {
                double result = 0.0;
                // Every result is cached, including 0 for unknown nodes, sections or materials, so
                // a failed lookup is not repeated.
                if (!_element_weights.TryGetValue(e_id, out result))
                {
                    var node = _bgraph.FindNode(e_id);
                    if (node != null)
                    {
                        if (node.StructuralMember is BuildingGraph.StructuralLineMember)
                        {
                            var lm = node.StructuralMember as BuildingGraph.StructuralLineMember;
                            if (_sections.ContainsKey(lm.CrossSectionId))
                            {
                                var sec = _sections[lm.CrossSectionId];
                                double length = BrareRio.Utils.Units.fromInternal(lm.Length, UnitTypeId.Meters);
                                // Line weight is section area times unit weight times length in
                                // meters; e.g. A 0.02, gam 25 and 5 m give 2.5.
                                result = sec.Physics.A * sec.Physics.gam * length;
                            }
                        }
                        else if (node.StructuralMember is BuildingGraph.StructuralAreaMember)
                        {
                            var lm = node.StructuralMember as BuildingGraph.StructuralAreaMember;
                            if (_materials.ContainsKey(lm.MaterialId))
                            {
                                var mat = _materials[lm.MaterialId];
                                var area = GetAreaOfAnalyticalSurface(e_id);
                                // Area weight is thickness times unit weight times analytical area
                                // in square meters; e.g. 0.2 × 25 × 10 gives 50.
                                result = lm.ThicknessConstant * mat.gam * area;
                            }
                        }
                    }
                    _element_weights.Add(e_id, result);
                }
                return result;
            }

            private double GetAreaOfAnalyticalSurface
            (
                ElementId e_id
            )
            {
                double result = 0;
                var rvt_elem = _document.GetElement(e_id);
                if (rvt_elem != null)
                {
                    var am = rvt_elem.GetAnalyticalModel();
                    // Any other analytical model, or none, asserts and leaves the area at 0, which
                    // makes the weight 0.
                    if (am is Autodesk.Revit.DB.Structure.AnalyticalModelSurface)
                    {
                        var amsPar = am.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_AREA);
                        if (amsPar != null && amsPar.HasValue)
                        {
                            // The analytical area parameter is converted to square meters; without
                            // a value the area stays 0.
                            result = BrareRio.Utils.Units.fromInternal(amsPar.AsDouble(), UnitTypeId.SquareMeters);
                        }
                    }
                    else
                    {
                        BrareRio.Debug.rvt_assert(false, "Inconsistency in data model");
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Pairs a shared connector with its share of an element's vertical force; the shares of
        /// one element add up to 1 after normalization.
        /// </summary>
        private class FactoredConnector
        {
            public BuildingGraph.Connector Connector;
            public double FactorPZ;
        }
    }
}

// The data of the column design dialog: written from its callers (ColumnDesignCmd, Calculation,
// ColumnCreepHandler, ColumnImperfectionHandler, analysis_design_control); the first commit lacks it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Column;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.DBUtils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
    /// <summary>
    /// What the column design dialog edits and the .dat writer reads: the selected columns with
    /// their structural lines and levels, the internal forces of the system's load cases at the
    /// column ends and middle (read from the system's result database), the combinations and the
    /// design settings.
    /// </summary>
    public class ColumnDesignDlgModel
    {
        /// <summary>The plane-wise support condition of the columns, from the fixation degrees of both ends.</summary>
        public enum FixationType
        {
            /// <summary>Held at the bottom only: bottom rotation fixed, top free to move.</summary>
            Cantilever,
            /// <summary>Held against movement at both ends, both free to rotate.</summary>
            PinEnded,
            /// <summary>Every other (elastic or fixed) support.</summary>
            Restrained,
        }

        /// <summary>Where along the column a force or elevation lies; the bottom is also named Base.</summary>
        public enum ElevationLocation
        {
            Bottom,
            Base = Bottom,
            Internal,
            Top,
        }

        /// <summary>A point of a column: its structural point and the level it belongs to.</summary>
        public class ElevationData
        {
            public ElevationLocation ElevationLocation { get; set; }
            /// <summary>Elevation of the point (internal units).</summary>
            public double LevelElevation { get; set; }
            public string LevelName { get; set; } = string.Empty;
            public XYZ StructuralPointCoordinate { get; set; } = XYZ.Zero;
        }

        /// <summary>A selected column: its element, structural line, ends and names.</summary>
        public class ColumnElement
        {
            public ElementId RevitElement { get; set; }
            public int StructuralLineId { get; set; }
            public double Length_Meters { get; set; }
            public ElevationData ElevationBottom { get; set; }
            public ElevationData ElevationTop { get; set; }
            public string LocationMark { get; set; } = string.Empty;
            public string BottomElevationIdentifier => ElevationBottom?.LevelName ?? string.Empty;
            public string Name { get; set; } = string.Empty;
            public string DesignName { get; set; } = string.Empty;
            public DesignResultData DesignResult { get; set; }
        }

        /// <summary>Internal forces of one load case at one point of a column's structural line.</summary>
        public class InternalForce
        {
            public int LoadCaseId { get; set; }
            public string LoadCaseDesignation { get; set; } = string.Empty;
            public string Action { get; set; } = string.Empty;
            /// <summary>Design option of the column (-1: main model).</summary>
            public int DesignOption { get; set; } = -1;
            public int StructuralLineId { get; set; }
            public ElevationData Elevation { get; set; }
            /// <summary>True at the start of the structural line (xi 0).</summary>
            public bool AtStartOfLine { get; set; }
            public double N { get; set; }
            public double Vy { get; set; }
            public double Vz { get; set; }
            public double My { get; set; }
            public double Mz { get; set; }
        }

        /// <summary>A load case of the system's results.</summary>
        public class LoadCaseData
        {
            public int Id { get; set; }
            public string Action { get; set; } = string.Empty;
            public string Designation { get; set; } = string.Empty;
        }

        /// <summary>
        /// Design results of a column as shared parameters of its analytical element: parameter
        /// name and value. A new, empty result writes nothing.
        /// </summary>
        public class DesignResultData
        {
            public Dictionary<string, double> Values { get; } = new Dictionary<string, double>();

            public void WriteToDesignParameters(Element element)
            {
                if (element == null)
                    return;
                foreach (var value in Values)
                    element.LookupParameter(value.Key)?.Set(value.Value);
            }
        }

        /// <summary>Reads the building graph of the document; throws when there is none.</summary>
        public ColumnDesignDlgModel(Document doc)
        {
            RevitDocument = doc;
            BuildingManager = BuildingManager.GetInitializedInstance(doc)
                ?? throw new InvalidOperationException("No building graph for the document");
            SourceDatabaseName = Application.Instance.MainSystemPathName(doc);
        }

        public Document RevitDocument { get; private set; }
        public BuildingManager BuildingManager { get; private set; }
        /// <summary>The system's result database the forces are read from.</summary>
        public string SourceDatabaseName { get; set; }

        public string Name { get; set; } = string.Empty;
        public bool NameIsReadonly { get; set; }

        public List<ColumnElement> Columns { get; } = new List<ColumnElement>();
        public List<InternalForce> InternalForces { get; } = new List<InternalForce>();
        public List<LoadCaseData> LoadCases { get; } = new List<LoadCaseData>();
        public int SelectedDesignOption { get; set; } = -1;
        /// <summary>The cross section of the (first) selected column, read with the forces.</summary>
        public CrossSection CrossSectionData { get; set; }
        private int _crossSectionId = -1;

        public List<DesignCombination> RevitCombinations { get; } = new List<DesignCombination>();
        public List<DesignCombination> UserDefinedCombinations { get; } = new List<DesignCombination>();
        public bool UseRevitCombinations { get; set; }
        /// <summary>The combinations of the fire design, listed after the others when method A is proved.</summary>
        public List<DesignCombination> FireProofCombinations { get; } = new List<DesignCombination>();

        /// <summary>The user's combinations, and the Revit ones where they are used.</summary>
        public IEnumerable<DesignCombination> AllCombinations =>
            (UseRevitCombinations ? RevitCombinations : Enumerable.Empty<DesignCombination>()).Concat(UserDefinedCombinations);

        public DesignProperties Design { get; set; } = new DesignProperties();
        public FixationDegree DesignFixationDegreeAtTop { get; set; } = new FixationDegree();
        public FixationDegree DesignFixationDegreeAtBottom { get; set; } = new FixationDegree();
        public ReinforcementDesign ReinforcementDesign { get; set; } = new ReinforcementDesign();
        public FireProtectionProof FireProtectionProof { get; set; } = new FireProtectionProof();
        public List<ColumnDesignEchoSet> EchoPresets { get; set; }

        public bool IsProcessImmediately { get; set; }
        public bool IsExportToSharedParameterPerformed { get; set; }

        /// <summary>The user's combinations as the design item stores them: number, action type and formula separated by tabs.</summary>
        public IEnumerable<string> GetUserDefinedCombinations()
        {
            return UserDefinedCombinations.Select(c => c.ToStorableString()).ToList();
        }

        public FixationType FixationTypeXYplane()
        {
            return FixationTypeOf(DesignFixationDegreeAtBottom.TranslationY, DesignFixationDegreeAtBottom.RotationZ,
                DesignFixationDegreeAtTop.TranslationY, DesignFixationDegreeAtTop.RotationZ);
        }

        public FixationType FixationTypeXZplane()
        {
            return FixationTypeOf(DesignFixationDegreeAtBottom.TranslationZ, DesignFixationDegreeAtBottom.RotationY,
                DesignFixationDegreeAtTop.TranslationZ, DesignFixationDegreeAtTop.RotationY);
        }

        private static FixationType FixationTypeOf(double bottomTranslation, double bottomRotation, double topTranslation, double topRotation)
        {
            const double tol = 0.01;
            if (bottomTranslation > 1.0 - tol && bottomRotation > 1.0 - tol && topTranslation < tol && topRotation < tol)
                return FixationType.Cantilever;
            if (bottomTranslation > 1.0 - tol && topTranslation > 1.0 - tol && bottomRotation < tol && topRotation < tol)
                return FixationType.PinEnded;
            return FixationType.Restrained;
        }

        /// <summary>
        /// Takes the columns of the given elements (by UniqueId) that the building graph holds as
        /// structural lines, and reads their internal forces from the system's result database.
        /// </summary>
        public void initialize(List<string> uniqueIds)
        {
            Columns.Clear();
            var levels = new FilteredElementCollector(RevitDocument).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();
            foreach (string uid in uniqueIds)
            {
                Element element = RevitDocument.getElement(uid);
                var line = element == null ? null : BuildingManager.BuildingGraph.FindNode(element.Id)?.StructuralMember as BuildingGraph.StructuralLineMember;
                if (line == null)
                    continue;
                XYZ start = line.CoordinateSystem.Origin;
                XYZ end = start + line.CoordinateSystem.BasisX * line.Length;
                bool startAtBottom = start.Z <= end.Z;
                if (Columns.Count == 0)
                    _crossSectionId = line.CrossSectionId;
                Columns.Add(new ColumnElement
                {
                    RevitElement = element.Id,
                    StructuralLineId = line.StructuralId,
                    Length_Meters = Units.ft2m(line.Length),
                    ElevationBottom = ElevationAt(startAtBottom ? start : end, ElevationLocation.Bottom, levels),
                    ElevationTop = ElevationAt(startAtBottom ? end : start, ElevationLocation.Top, levels),
                    LocationMark = element.get_Parameter(BuiltInParameter.COLUMN_LOCATION_MARK)?.AsString() ?? string.Empty,
                    Name = element.Name ?? string.Empty,
                });
            }
            ReadInternalForces(uniqueIds);
        }

        private static ElevationData ElevationAt(XYZ point, ElevationLocation location, List<Level> levels)
        {
            // The level of a point is the highest one at or below it (the lowest if none is).
            Level level = levels.LastOrDefault(l => l.Elevation <= point.Z + 1.0e-6) ?? levels.FirstOrDefault();
            return new ElevationData
            {
                ElevationLocation = location,
                LevelElevation = level?.Elevation ?? point.Z,
                LevelName = level?.Name ?? string.Empty,
                StructuralPointCoordinate = point,
            };
        }

        /// <summary>The column forces at start, middle and end of each selected column, per load case of the results.</summary>
        private void ReadInternalForces(List<string> uniqueIds)
        {
            InternalForces.Clear();
            LoadCases.Clear();
            if (Columns.Count == 0 || string.IsNullOrEmpty(SourceDatabaseName) || !File.Exists(SourceDatabaseName))
                return;
            using (var cdb = new FileCdb())
            {
                if (((ICdb)cdb).open(SourceDatabaseName) != CdbError.NONE)
                    return;
                using (var sections = new CrossSectionReader(cdb.Index))
                    CrossSectionData = sections.ReadSection(_crossSectionId);
                using (var model = new AnalysisModel(cdb.Index))
                {
                    foreach (var lc in model.Result.GetLoadCases())
                        LoadCases.Add(new LoadCaseData { Id = lc.Id, Action = lc.Action ?? string.Empty, Designation = lc.Name ?? string.Empty });
                    var loadCase = LoadCases.ToDictionary(l => l.Id);
                    foreach (var r in model.Result.GetColumnResults(LoadCases.Select(l => l.Id).ToList(), uniqueIds, Locations.StartMiddleEnd))
                    {
                        var column = Columns.FirstOrDefault(c => c.StructuralLineId == r.StructuralId);
                        if (column == null)
                            continue;
                        bool atStart = r.Xi < 1.0e-6;
                        bool startAtBottom = column.ElevationBottom.StructuralPointCoordinate.Z <= column.ElevationTop.StructuralPointCoordinate.Z;
                        ElevationData at = Math.Abs(r.Xi - 0.5) < 1.0e-6
                            ? new ElevationData { ElevationLocation = ElevationLocation.Internal, LevelElevation = column.ElevationBottom.LevelElevation, LevelName = column.ElevationBottom.LevelName }
                            : (atStart == startAtBottom ? column.ElevationBottom : column.ElevationTop);
                        InternalForces.Add(new InternalForce
                        {
                            LoadCaseId = r.LoadCaseId,
                            LoadCaseDesignation = loadCase[r.LoadCaseId].Designation,
                            Action = loadCase[r.LoadCaseId].Action,
                            StructuralLineId = r.StructuralId,
                            Elevation = at,
                            AtStartOfLine = atStart,
                            N = r.N, Vy = r.Vy, Vz = r.Vz, My = r.My, Mz = r.Mz,
                        });
                    }
                }
            }
        }
    }
}

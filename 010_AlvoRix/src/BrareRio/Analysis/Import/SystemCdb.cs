using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.DB;
using System.Runtime.InteropServices;
using AlvoRix;
using BrareRio.Revit;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// Class used to load a BrareRio Database (CDB) file into memory.
    /// </summary>
	public partial class SystemCdb
	{
		/// <summary>
		/// Flags  used to request analysis results.
		/// </summary>
		public enum CdbResults
		{
			None = 0,
			Displacements = 1,
			Forces = 2,
			/// <summary>
			/// 15 sets bits 1, 2, 4 and 8, so it includes Displacements and Forces.
			/// </summary>
			AnalysisResults = 15,
			NonLinearParameters = 16,
			Reinforcement = 32,
			/// <summary>
			/// 15 | 32 = 47.
			/// </summary>
			DesignResults = (AnalysisResults | Reinforcement)
		}

        /// <summary>
        /// Class defined to code the finite elements kind
        /// </summary>
		public enum ElementCode
		{
			noCode = 0, 
			crossSection = 9, 
			node = 20, 
			StrPt = 30,
			StrLine = 31,
			StrRe = 32,
			StrVol = 33,
			beam = 100,
			dslns = 120,
			truss = 150, 
			cable = 160, 
			spring = 170, 
			bound = 180, 
			pipe = 190, 
			quad = 200, 
			bric = 300
		}

		/// <summary>
		/// Enum to read only specifis Finite Elements of the FE modell
		/// </summary>
		public enum FEItems
		{
			None = 0x00,
			Nodes = 0x01,
            /// <summary>
            /// Each element kind carries the Nodes bit, so requesting any element type also reads
            /// nodes. A test like (x &amp; Beams) == Beams needs both bits.
            /// </summary>
            Beams = 0x02 | Nodes,
            Dslns = 0x04 | Nodes,
            Quads = 0x08 | Nodes,
			/// <summary>
			/// 0x02 | 0x04 | 0x08, each with 0x01, gives 0x0F.
			/// </summary>
			AllFiniteElement = Beams | Dslns | Quads
		}
        /// <summary>
        /// Enum to read only specific structural model entities
        /// </summary>
        public enum ModelItems
        {
            None = 0x00,
            StructuralNodes    = 0x10,
            /// <summary>
            /// 0x30 already contains 0x10, so lines imply points. A bit test for lines requires
            /// both 0x20 and 0x10.
            /// </summary>
            StructuralLines    = 0x30| StructuralNodes,
            /// <summary>
            /// 0x50 contains 0x10, so areas imply points too.
            /// </summary>
            StructuralAreas = 0x50 | StructuralNodes,
            /// <summary>
            /// 0x10 | 0x30 | 0x50 = 0x70.
            /// </summary>
            AllStructuralModel = (StructuralNodes | StructuralLines | StructuralAreas)
        }

        private BrareRio.DB.ICdb m_cdb;

		private int m_vers;

		private cs_syst m_systemInfo;
        /// <summary>
        /// Number of reinforcement layers, used as the loop bound when copying aslSum into
        /// setAsReq.
        /// </summary>
        private static int m_nlayers = 10;

		private List<CdbNode> m_nodes;
		private int[] m_inrx;

		private FEItems m_FEItems;
        private List<CdbBeam> m_beams;
        private List<CdbBeam> m_dslns;

        private void removeDesignElement(int index)
        {
            // Removing shifts later indices down by one. DesignElements returns this same list, so
            // callers see the change.
            m_dslns.RemoveAt(index);
        }
        private List<CdbQuad> m_quads;
		private Dictionary<int, List<CdbQuadProperties>> m_quadProp;

		private Dictionary<int, CdbStructuralPoint> m_structuralPoints;
		private Dictionary<int, CdbStructuralLine> m_structuralLines;
		private Dictionary<string, List<int>> m_guidSlnMapping;
        private Dictionary<int, ElbenorPair<int, int>> m_slnBeam;

		private Dictionary<int, CdbStructuralRegion> m_structuralRegions;
		private Dictionary<string, List<int>> m_guidSReMapping;
        private Dictionary<int, ElbenorPair<int, int>> m_sReQuad;

		private Dictionary<int, CdbMaterial> m_materials;
		private Dictionary<int, CdbPrestressingSchema> m_prestressingSchemas;

		private Dictionary<int, CdbLoadCase> m_LoadCases;

		private Dictionary<int, CdbGroup> m_groups;

        private Dictionary<int, Dictionary<int, CdbQuadForces>> m_quadForces;
        private Dictionary<int, Dictionary<int, CdbQuadRFC>> m_quadReinforcement;
		private Dictionary<ElementCode, List<int>> m_DesignCases;

		private Dictionary<int, CdbCrossSection> m_crossSections;

		private bool m_readQuadProperties;
        private Dictionary<string, int> m_guidSptMapping;
        private Dictionary<string, List<CdbPlacement>> m_placements;

        /// <summary>
        /// Constructor of the SystemCdb class
        /// </summary>
        /// <param name="cdb">BrareRio Database Pointer</param>
        public SystemCdb(ICdb cdb)
		{
			m_cdb = cdb;

			m_vers = getVersionCdb(m_cdb);
			m_readQuadProperties = true;

			iniDataManagers();
		}
        /// <summary>
        /// Get the version of the active database
        /// </summary>
        internal static int getVersionCdb(ICdb icdb)
        {
            return icdb.getVersion();
        }
        /// <summary>
        /// Initialization of data manager objects
        /// </summary>
        void iniDataManagers()
        {
            m_FEItems = FEItems.None;

            m_systemInfo = new cs_syst();

            m_nodes = new List<CdbNode>();
            m_inrx = null;

            m_beams = new List<CdbBeam>();
            m_dslns = new List<CdbBeam>();
            m_quads = new List<CdbQuad>();
            m_quadProp = new Dictionary<int, List<CdbQuadProperties>>();

            m_structuralPoints = new Dictionary<int, CdbStructuralPoint>();
            m_structuralLines = new Dictionary<int, CdbStructuralLine>();
			m_guidSlnMapping = new Dictionary<string, List<int>>();
			m_slnBeam = new Dictionary<int, ElbenorPair<int, int>>();

            m_structuralRegions = new Dictionary<int, CdbStructuralRegion>();
			m_guidSReMapping = new Dictionary<string, List<int>>();
			m_sReQuad = new Dictionary<int, ElbenorPair<int, int>>();

            m_materials = new Dictionary<int, CdbMaterial>();
			m_LoadCases = new Dictionary<int, CdbLoadCase>();
			m_groups = new Dictionary<int, CdbGroup>();
            m_quadForces = new Dictionary<int, Dictionary<int, CdbQuadForces>>();
			m_DesignCases = new Dictionary<ElementCode, List<int>>();
            m_crossSections = new Dictionary<int, CdbCrossSection>();
            m_quadReinforcement = new Dictionary<int, Dictionary<int, CdbQuadRFC>>();
			m_guidSptMapping = new Dictionary<string, int>();
			m_prestressingSchemas = new Dictionary<int, CdbPrestressingSchema>();
			m_placements = new Dictionary<string, List<CdbPlacement>>();
        }
        /// <summary>
        /// Read the number of reinforcement concrete layers
        /// </summary>
        public static int nLay { get { return m_nlayers; } }

        /// <summary>
        /// ReadOnly structural line
        /// </summary>
        public List<CdbBeam> DesignElements { get { return m_dslns; } }
        /// <summary>
        /// Set this option to true to read quad properties
        /// </summary>
        /// <param name="val">if true isins sets and reads the properties of the quads </param>
		public void includeQuadProperties(bool val)
		{
			// Only takes effect for a later initSystem. Quad properties are read under quad + 11 =
			// 211 with second key 0.
			m_readQuadProperties = val;
		}
		/// <summary>
		/// Main initialization function. Allows to read specific Items in the Finite Element and the Structural Model
		/// </summary>
		/// <param name="items">Items to read</param>
		public void initSystem(ModelItems items)
		{
			// Without a database nothing is read, and the state stays as iniDataManagers left it.
			if (m_cdb == null)
				return;

			FEItems FEinstances;
			// Only the four named values are mapped. Any other value reads no finite elements,
			// though initStructuralModel still tests its bits. StructuralNodes | StructuralLines
			// equals StructuralLines numerically, and StructuralLines | StructuralAreas equals
			// AllStructuralModel.
			switch(items)
			{
				case ModelItems.StructuralNodes:
					FEinstances = FEItems.Nodes;
					break;
				case ModelItems.StructuralLines:
					// Both flags carry Nodes, so nodes are read as well.
					FEinstances = FEItems.Beams | FEItems.Dslns;
					break;
				case ModelItems.StructuralAreas:
					FEinstances = FEItems.Quads;
					break;
				case ModelItems.AllStructuralModel:
					FEinstances = FEItems.AllFiniteElement;
					break;
				default:
					FEinstances = FEItems.None;
					break;
			}
			mapCdb(items, FEinstances);
		}
		/// <summary>
		/// Map the cdb data to the data structure
		/// </summary>
		private void mapCdb(ModelItems items, FEItems FEinstances)
		{
			// Record 10/0 holds the system data. It is copied into a struct and freed right away.
			cs_syst? sys_data = m_cdb.readData<cs_syst>(10, 0);
			m_cdb.free(10, 0);

			if (sys_data.HasValue)
			{
				m_systemInfo = sys_data.Value;

				//Read nodes for structural model first
				initFiniteElementModel(FEinstances);
				// The structural model is read after the finite elements because its beam and quad
				// range mappings are built from m_beams and m_quads.
				initStructuralModel(items);

				// m_FEItems is only set when the system record exists. getResults tests it, so
				// without that record no beam or quad results are read.
				m_FEItems = FEinstances;
			}
		}

		/// <summary>
		/// Read materials, load cases, groups and design cases needed for the results
		/// </summary>
		/// <param name="ignoreLc">Type of load cases that are not read</param>
		/// <returns>true if load cases were found</returns>
		public bool initResults(CdbLoadCase.LoadCaseType ignoreLc = CdbLoadCase.LoadCaseType.Superposition)
		{
			if (m_cdb == null)
				return false;

			// This must run before getResults. It fills m_LoadCases, which getResults needs, and
			// m_DesignCases, without which no reinforcement is read.
			readMaterials();
			// Load cases of type ignoreLc are dropped, which by default means superposition cases.
			getLoadCases(ignoreLc);
			readDataFromCdb(11, 0, readGroups);
			getDesignCases();
			// Returns true when at least one load case remains after filtering.
			return m_LoadCases.Count > 0;
		}

		/// <summary>
		/// Read the requested results of all load cases and design cases
		/// </summary>
		public bool getResults(CdbResults resType)
		{
			if (m_cdb == null)
				return false;
			if (m_LoadCases.Count == 0)
				return false;

			// Record keys are node + 4 = 24 for displacements, beam + 2 = 102 for beam forces and
			// quad + 11 = 211 for quad forces, with the load case id as the second key.
			foreach (KeyValuePair<int, CdbLoadCase> lc in m_LoadCases)
			{
				if ((resType & CdbResults.Displacements) == CdbResults.Displacements)
					readDataFromCdb((int)ElementCode.node + 4, lc.Value, getNodalDisplacements);
				// Forces are only read for element kinds loaded by initSystem, as tracked in
				// m_FEItems.
				if ((m_FEItems & FEItems.Beams) == FEItems.Beams && (resType & CdbResults.Forces) == CdbResults.Forces)
					readDataFromCdb((int)ElementCode.beam + 2, lc.Value, getBeamForces);
				if ((m_FEItems & FEItems.Quads) == FEItems.Quads)
				{
					if ((resType & CdbResults.Forces) == CdbResults.Forces)
						readDataFromCdb((int)ElementCode.quad + 11, lc.Value, getQuadForces);
				}
			}

			// Reinforcement keys are beam + 6 = 106, dslns + 6 = 126 and quad + 61 = 261, with the
			// design case as the second key.
			if ((resType & CdbResults.Reinforcement) == CdbResults.Reinforcement)
			{
				if ((m_FEItems & FEItems.Beams) == FEItems.Beams && m_DesignCases.ContainsKey(ElementCode.beam))
				{
					foreach (int dc in m_DesignCases[ElementCode.beam])
					{
						readDataFromCdb((int)ElementCode.beam + 6, dc, initReinforcementBeams);
						evaluateReinforcementBeams(dc);
					}
				}
				if ((m_FEItems & FEItems.Dslns) == FEItems.Dslns && m_DesignCases.ContainsKey(ElementCode.dslns))
				{
					foreach (int dc in m_DesignCases[ElementCode.dslns])
					{
						readDataFromCdb((int)ElementCode.dslns + 6, dc, initReinforcementDslns);
						evaluateReinforcementDslns(dc);
					}
				}
				if ((m_FEItems & FEItems.Quads) == FEItems.Quads && m_DesignCases.ContainsKey(ElementCode.quad))
				{
					foreach (int dc in m_DesignCases[ElementCode.quad])
					{
						// Quad design cases are listed under quad + 60 in getDesignCases, but
						// their data is read under quad + 61 with the same design case number.
						readDataFromCdb((int)ElementCode.quad + 61, dc, initReinforcementQuads);
						evaluateReinforcementDslns(dc);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Read the requested results of a single load case and design case
		/// </summary>
		public bool getResults(CdbResults resType, int i_lc, int i_dc)
		{
			if (m_cdb == null)
				return false;

			// An unknown load case skips the load-case results without failing, and the method
			// still returns true.
			if (m_LoadCases.ContainsKey(i_lc))
			{
				CdbLoadCase lc = m_LoadCases[i_lc];
				if ((resType & CdbResults.Displacements) == CdbResults.Displacements)
					readDataFromCdb((int)ElementCode.node + 4, lc, getNodalDisplacements);
				if ((m_FEItems & FEItems.Beams) == FEItems.Beams && (resType & CdbResults.Forces) == CdbResults.Forces)
					readDataFromCdb((int)ElementCode.beam + 2, lc, getBeamForces);
				if ((m_FEItems & FEItems.Quads) == FEItems.Quads)
				{
					if ((resType & CdbResults.Forces) == CdbResults.Forces)
						readDataFromCdb((int)ElementCode.quad + 11, lc, getQuadForces);
				}
			}

			if ((resType & CdbResults.Reinforcement) == CdbResults.Reinforcement)
			{
				// A design case is only read when getDesignCases listed it for that element kind.
				if ((m_FEItems & FEItems.Beams) == FEItems.Beams && m_DesignCases.ContainsKey(ElementCode.beam) && m_DesignCases[ElementCode.beam].Contains(i_dc))
				{
					readDataFromCdb((int)ElementCode.beam + 6, i_dc, initReinforcementBeams);
					evaluateReinforcementBeams(i_dc);
				}
				if ((m_FEItems & FEItems.Dslns) == FEItems.Dslns && m_DesignCases.ContainsKey(ElementCode.dslns) && m_DesignCases[ElementCode.dslns].Contains(i_dc))
				{
					readDataFromCdb((int)ElementCode.dslns + 6, i_dc, initReinforcementDslns);
					evaluateReinforcementDslns(i_dc);
				}
				if ((m_FEItems & FEItems.Quads) == FEItems.Quads && m_DesignCases.ContainsKey(ElementCode.quad) && m_DesignCases[ElementCode.quad].Contains(i_dc))
				{
					readDataFromCdb((int)ElementCode.quad + 61, i_dc, initReinforcementQuads);
				}
			}
			return true;
		}

		/// <summary>
		/// Initial Reading of the structural model
		/// </summary>
		void initStructuralModel(ModelItems items)
		{
			if ((items & ModelItems.StructuralNodes) == ModelItems.StructuralNodes)
				readStructuralPoints();
			if ((items & ModelItems.StructuralLines) == ModelItems.StructuralLines)
			{
				readStructuralLines();
				setupSlnBeamMapping();
			}
			if ((items & ModelItems.StructuralAreas) == ModelItems.StructuralAreas)
			{
				readStructuralRegions();
				setupSReQuadMapping();
			}
		}

		/// <summary>
		/// Map every structural region to the range of quads inside it
		/// </summary>
		void setupSReQuadMapping()
		{
			// Precondition: m_quads is grouped by related region, so each region's quads form one
			// contiguous run. The first pass creates one entry per run start and the second fills
			// First and Second as inclusive indices into m_quads. Example: regions 1,1,2,2,2 give
			// 1 → (0,1) and 2 → (2,4).
			if (m_quads.Count < 1)
				return;

			// The mapping is rebuilt on every call, unlike the beam mapping, which is kept once
			// filled.
			m_sReQuad = new Dictionary<int, ElbenorPair<int, int>>();
			int i;
			int region = 0;
			for (i = 0; i < m_quads.Count; i++)
			{
				int sre = m_quads[i].relatedRegion();
				if (sre != region)
				{
					region = sre;
					m_sReQuad[region] = new ElbenorPair<int, int>();
				}
			}
			region = 0;
			for (i = 0; i < m_quads.Count; i++)
			{
				int sre = m_quads[i].relatedRegion();
				if (sre != region)
				{
					// At the start region is 0, meaning no run is open yet, so there is nothing to
					// close.
					if (region > 0)
						m_sReQuad[region].Second = i - 1;
					m_sReQuad[sre].First = i;
					region = sre;
				}
			}
			// Close the last run. After the loop i equals m_quads.Count, so Second becomes the
			// last index.
			if (m_sReQuad.ContainsKey(region))
				m_sReQuad[region].Second = i - 1;
		}

		/// <summary>
		/// Read the structural regions written in the cdb
		/// </summary>
		void readStructuralRegions()
		{
			if (m_structuralRegions.Count > 0)
				return;

			int kwh = (int)ElementCode.StrRe;
			int kwl = 0;
			// getNextKey moves kwh and kwl to the next stored key. The loop runs while the first
			// key stays StrRe, so kwl walks the region numbers.
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.StrRe)
			{
				CdbStructuralRegion sre = createFromCdb<CdbStructuralRegion>(m_cdb, kwh, kwl, CdbStructuralRegion.newFromCdb);
				if (sre != null)
				{
					// Boundary curves are looked up in m_structuralLines, so lines must be read
					// before regions, and ids not found are skipped silently. Because of the early
					// return above, regions read while no lines are loaded, for example through
					// getStructuralAreas, never get those curves later.
					List<int> outer = sre.outerBoundary();
					foreach (int sln in outer)
					{
						if (m_structuralLines.ContainsKey(sln))
							sre.insertOuterCurve(m_structuralLines[sln]);
					}
					List<int> inner = sre.innerBoundary();
					foreach (int sln in inner)
					{
						if (m_structuralLines.ContainsKey(sln))
							sre.insertInnerCurve(m_structuralLines[sln]);
					}
					m_structuralRegions[kwl] = sre;
					// Several region records may share one GUID, so each GUID maps to a list of
					// region numbers.
					if (!m_guidSReMapping.ContainsKey(sre.Guid))
						m_guidSReMapping[sre.Guid] = new List<int>();
					m_guidSReMapping[sre.Guid].Add(kwl);
				}

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}

		/// <summary>
		/// Map every structural line to the range of beams along it
		/// </summary>
		void setupSlnBeamMapping()
		{
			// Built once. With no beams the mapping stays empty, and beamsAlongSLN then returns
			// null for every line.
			if (m_slnBeam.Count > 0 || m_beams.Count < 1)
				return;

			// Same scheme as setupSReQuadMapping, keyed by each beam's m_nref. Beams must be
			// grouped by m_nref, and each line gets an inclusive index range into m_beams that
			// works with beamByInr. Example: m_nref 4,4,4,7 gives 4 → (0,2) and 7 → (3,3).
			m_slnBeam = new Dictionary<int, ElbenorPair<int, int>>();
			int i;
			int sln = 0;
			for (i = 0; i < m_beams.Count; i++)
			{
				if (m_beams[i].Data.m_nref != sln)
				{
					sln = m_beams[i].Data.m_nref;
					m_slnBeam[sln] = new ElbenorPair<int, int>();
				}
			}
			sln = 0;
			for (i = 0; i < m_beams.Count; i++)
			{
				if (m_beams[i].Data.m_nref != sln)
				{
					if (sln > 0)
						m_slnBeam[sln].Second = i - 1;
					sln = m_beams[i].Data.m_nref;
					m_slnBeam[sln].First = i;
				}
			}
			if (m_slnBeam.ContainsKey(sln))
				m_slnBeam[sln].Second = i - 1;
		}

		/// <summary>
		/// Read a cross section from its ID
		/// </summary>
		void initCrossSection(int id)
		{
			if (m_crossSections.ContainsKey(id))
				return;

			CdbCrossSection cs = createFromCdb<CdbCrossSection>(m_cdb, (int)ElementCode.crossSection, id, CdbCrossSection.newFromCdb);
			if (cs != null)
				m_crossSections[id] = cs;
		}

		/// <summary>
		/// Read the structural points written in the cdb
		/// </summary>
		void readStructuralPoints()
		{
			if (m_structuralPoints.Count > 0)
				return;

			int kwh = (int)ElementCode.StrPt;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.StrPt)
			{
				CdbStructuralPoint spt = createFromCdb<CdbStructuralPoint>(m_cdb, kwh, kwl, CdbStructuralPoint.newFromCdb);
				if (spt != null)
				{
					m_structuralPoints[kwl] = spt;
					// A later point with the same GUID replaces the earlier one in the GUID map.
					m_guidSptMapping[spt.Guid] = kwl;
				}

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}

		/// <summary>
		/// Read the name of the file
		/// </summary>
		public string systemName()
		{
			return systemName(m_systemInfo);
		}
		/// <summary>
		/// Read the name of the file
		/// </summary>
		public static unsafe string systemName(cs_syst sysInfo)
		{
			int sys_struct_size = Marshal.SizeOf(sysInfo);
			int name_size = Math.Min((sys_struct_size - 4) / 4 - 1, 256);
			// Reads UTF-16 text from m_txt up to the first null character.
			string name = Marshal.PtrToStringUni(new IntPtr(sysInfo.m_txt));
			return name;
		}

		/// <summary>
		/// Initial Reading of all the Finite Element Model
		/// </summary>
		void initFiniteElementModel(FEItems FEinstances)
		{
			if ((FEinstances & FEItems.Nodes) == FEItems.Nodes)
				readDataFromCdb((int)ElementCode.node, 0, readNodes);
			if((FEinstances & FEItems.Beams) == FEItems.Beams)
				readDataFromCdb((int)ElementCode.beam, 0, readBeams);
            if ((FEinstances & FEItems.Dslns) == FEItems.Dslns)
                readDataFromCdb((int)ElementCode.dslns, 0, readDslns);
            if ((FEinstances & FEItems.Quads) == FEItems.Quads)
            {
                readDataFromCdb((int)ElementCode.quad, 0, readQuads);
                if (m_readQuadProperties)
                    readDataFromCdb((int)ElementCode.quad + 11, 0, readQuadProperties);
            }
		}
		/// <summary>
		/// Read the information of the nodes
		/// </summary>
		/// <param name="kwh">Keyword majority to read</param>
		/// <param name="kwl">keyword minority to read</param>
		void readNodes(int kwh = (int)ElementCode.node, int kwl = 0)
		{
			// Nodes are read once, and later calls keep the existing list.
			if (m_nodes.Count > 0)
				return;

			m_nodes = new List<CdbNode>();
			int maxnr = 0;
			// Read all Nodes
			cs_node? node = m_cdb.readData<cs_node>(kwh, kwl);
			// Records of the key are read one after another until readData returns null.
			while (node != null)
			{
				CdbNode obtainedNode = new CdbNode();
				obtainedNode.setData(node.Value);
				maxnr = Math.Max(maxnr, obtainedNode.Id);
				m_nodes.Add(obtainedNode);

                node = m_cdb.readData<cs_node>(kwh, kwl, CdbReadWriteMode.Open);
			}
			// m_inrx maps a node number to its list position plus one, so 0 marks a number with no
			// node. Example: nodes numbered 5, 2, 9 in read order give maxnr 9, an array of length
			// 10, and m_inrx[5] = 1, m_inrx[2] = 2, m_inrx[9] = 3. The array size follows the
			// highest node number, not the node count.
			m_inrx = new int[maxnr + 1];
			int inr = 0;
			for (; inr < m_nodes.Count; )
			{
				int inx = m_nodes[inr].Id;
				Debug.rvt_assert(inx > 0 && inx <= maxnr);
				// ++inr both advances the loop and stores the one-based position. Node numbers
				// must be positive and no larger than maxnr.
				m_inrx[inx] = ++inr;
			}
        }


		/// <summary>
		/// Read the material information stored in the CDB
		/// </summary>
		void readMaterials()
		{
			if (m_materials.Count > 0)
				return;

			int kwh = 1;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == 1)
			{
				CdbMaterial mat = createFromCdb<CdbMaterial>(m_cdb, kwh, kwl, CdbMaterial.newFromCdb);
				if (mat != null)
				{
					m_materials[kwl] = mat;
				}

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}

        /// <summary>
        /// Read the Load cases for results
        /// </summary>
        void getLoadCases(CdbLoadCase.LoadCaseType exception = CdbLoadCase.LoadCaseType.Invalid)
		{ 

			if (m_LoadCases.Count > 0)
				return;

			int kwh = 12;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == 12)
			{
				CdbLoadCase lc = createFromCdb<CdbLoadCase>(m_cdb, kwh, kwl, CdbLoadCase.newFromCdb);
                // Load cases whose type equals exception are excluded. The default, Invalid, keeps
                // every valid type.
                if (lc != null && lc.Type != exception)
                {
                    m_LoadCases[kwl] = lc;
                }

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}
		/// <summary>
		/// Read the design cases written in the cdb. These design cases correspond to the reinforcement of the structure
		/// </summary> 
		void getDesignCases()
		{
			if (m_DesignCases.Count > 0)
				return;

			//beam reinforcement
			m_DesignCases[ElementCode.beam] = new List<int>();
			int kwh = (int)ElementCode.beam + 6;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.beam + 6)
			{
				m_DesignCases[ElementCode.beam].Add(kwl);
				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
			//dslns reinforcement
			m_DesignCases[ElementCode.dslns] = new List<int>();
			kwh = (int)ElementCode.dslns + 6;
			kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.dslns + 6)
			{
				m_DesignCases[ElementCode.dslns].Add(kwl);
				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
			//quad reinforcement
			m_DesignCases[ElementCode.quad] = new List<int>();
			kwh = (int)ElementCode.quad + 60;
			kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.quad + 60)
			{
				m_DesignCases[ElementCode.quad].Add(kwl);
				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}
		/// <summary>
		/// Read the groups of the structural system
		/// </summary>
		void readGroups(int kwh = 11, int kwl = 0)
		{
			if (m_groups.Count > 0)
				return;

            var group = m_cdb.readData<cs_grp>(kwh, kwl);
            if (group == null)
                group = m_cdb.readData<cs_grp>(kwh, kwl);
			while (group != null)
			{
				// One group number may appear in several records, one per element type, and they
				// are merged into a single CdbGroup.
				if (!m_groups.ContainsKey(group.Value.m_ng))
					m_groups[group.Value.m_ng] = new CdbGroup(group.Value.m_ng);
				ElementCode eleCode = (ElementCode)group.Value.m_typ;
				m_groups[group.Value.m_ng].setData(eleCode, group.Value);

				group = m_cdb.readData<cs_grp>(kwh, kwl, CdbReadWriteMode.Open);
			}
		}

		/// <summary>
		/// Read the prestressing schemes written in the cdb
		/// </summary>
		void readPrestressingSchemes()
		{
			if (m_prestressingSchemas.Count > 0)
				return;

			int kwh = 4;
			int kwl = 0;

			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == 4)
			{
				CdbPrestressingSchema scheme = createFromCdb<CdbPrestressingSchema>(m_cdb, kwh, kwl, CdbPrestressingSchema.newFromCdb);
				if (scheme != null)
				{
					m_prestressingSchemas[kwl] = scheme;
				}

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}

		/// <summary>
		/// Read the written placements in the cdb
		/// </summary>
		void readPlacements()
		{
			if (m_placements.Count > 0)
				return;

			int kwh = 3;
			int kwl = 0;
            
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == 3)
			{
                // The placement key is the text unpacked from kwl. Records under one key are
                // collected into one list.
                var axis_id = CdbHelper.cunpack(new int[] { kwl });

                cs_axis? axis = m_cdb.readData<cs_axis>(kwh, kwl);
                while (axis != null)
                {
                    var id0 = axis.Value.m_id0; // axis id
                    // For m_id0 107, a cs_axis_plc is read in Continue mode after the axis record.
                    // Other axis records are passed over.
                    if (id0 == 107)
                    {
                        CdbPlacement p = null;
                        cs_axis_plc? placement = m_cdb.readData<cs_axis_plc>(kwh, kwl, CdbReadWriteMode.Continue);
                        if (placement != null)
                        {
                            p = new CdbPlacement(axis_id, placement.Value);
                        }

                        if (p != null)
                        {
                            // the placements are written in different records
                            if (!m_placements.ContainsKey(axis_id))
                                m_placements[axis_id] = new List<CdbPlacement>();

                            m_placements[axis_id].Add(p);
                        }
                    }

                    axis = m_cdb.readData<cs_axis>(kwh, kwl, CdbReadWriteMode.Open);
                }

                CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
        }


		/// <summary>
		/// Read the nodal displacements from the results of the analysis
		/// </summary>
		void getNodalDisplacements(CdbLoadCase lc)
		{ 
			if (m_nodes.Count == 0)
				return;

			// Read all Nodal Displacements for the read case
			cs_n_disp? disp = m_cdb.readData<cs_n_disp>((int)ElementCode.node + 4, lc.Id);
			while (disp != null)
			{
				CdbNodalDisplacements retVal = new CdbNodalDisplacements(lc.Id);
				retVal.setData(disp.Value);

				// Displacements for node numbers not in m_nodes are dropped.
				CdbNode node = nodeByNr(retVal.Node);
				if (node != null)
                {
                    node.setDisplacements(retVal);
                }
				disp = m_cdb.readData<cs_n_disp>((int)ElementCode.node + 4, lc.Id, CdbReadWriteMode.Open);
			}
		}
		/// <summary>
		/// Read the beam forces from the results of the analysis
		/// </summary>
		void getBeamForces(CdbLoadCase lc)
		{
			if (m_beams.Count == 0)
				return;

			var f3d = m_cdb.readData<cs_beam_for>((int)ElementCode.beam + 2, lc.Id);
			while (f3d != null)
			{
				//get all forces on beams
				if (f3d.Value.m_nr != 0)
				{
                    CdbBeamForces retVal = new CdbBeamForces(lc.Id);
					retVal.setData(f3d.Value);

					// beamByNr is a binary search, so m_beams must be sorted ascending by Id.
					CdbBeam beam = beamByNr(retVal.Beam);

					if (beam != null)
						beam.insertForces(retVal);

				}
				f3d = m_cdb.readData<cs_beam_for>((int)ElementCode.beam + 2, lc.Id, CdbReadWriteMode.Open);
			}
		}

		/// <summary>
		/// Read the quad forces from the results of the analysis
		/// </summary>
		void getQuadForces(CdbLoadCase lc)
		{
			if (m_quads.Count == 0)
				return;

			var fQuad = m_cdb.readData<cs_quad_nfo>((int)ElementCode.quad + 11, lc.Id);
			while (fQuad != null)
			{
				//get all quad forces
				if (fQuad.Value.m_nr != 0)
				{
					if (!m_quadForces.ContainsKey(lc.Id))
						m_quadForces[lc.Id] = new Dictionary<int, CdbQuadForces>();
                    CdbQuadForces retVal = new CdbQuadForces(lc.Id);
					retVal.setData(fQuad.Value);

					// Forces are stored per load case and per node number, since m_nr is matched
					// against node ids below. Several quads sharing a corner node therefore
					// receive the same CdbQuadForces object.
					m_quadForces[lc.Id][fQuad.Value.m_nr] = retVal;
				}
				fQuad = m_cdb.readData<cs_quad_nfo>((int)ElementCode.quad + 11, lc.Id, CdbReadWriteMode.Open);
			}
			foreach (CdbQuad quad in m_quads)
			{
				// Each quad has four corner slots, and null nodes are skipped.
				for (int i = 0 ; i < 4; i++)
				{
					CdbNode QNode = quad.node(i);
					if (QNode != null)
					{
						if (m_quadForces.ContainsKey(lc.Id) && m_quadForces[lc.Id].ContainsKey(QNode.Id))
							quad.insertForces(m_quadForces[lc.Id][QNode.Id]);
					}
				}
			}

		}
        /// <summary>
        /// Reads reinforcement information of beam and linear strucutral elements (e.g dslns)
        /// </summary>
        /// <param name="dc">Reinforcement case</param>
		void evaluateReinforcementBeams(int dc)
		{
			if (m_beams.Count < 1)
				return;
			foreach(CdbBeam beam in m_beams)
			{
				if (beam.hasReinforcement())
				{
					List<CdbBeamRFC> rfc = beam.reinforcement(dc);
                    foreach(CdbBeamRFC rfcElem in rfc)
					{
                        // Each reinforcement entry uses the cross section at its own position X,
                        // matched with a tolerance of 0.0001.
                        var cs = beam.section(rfcElem.X, 0.0001);
                        int nq = cs.m_nq;
                        // nq 0 means no section. Sections not already in m_crossSections, which
                        // initCrossSection fills, leave the entry unchanged.
                        if (nq > 0 && m_crossSections.ContainsKey(nq))
						{
							CdbCrossSection crSect = m_crossSections[nq];
							// One value is set per layer, for nLay = 10 layers.
							for (int i = 0; i < m_nlayers; i++)
								rfcElem.setAsReq(i, crSect.aslSum(i));
						}
					}
				}
			}
		}

		void evaluateReinforcementDslns(int dc)
		{
			if (m_dslns.Count < 1)
				return;
			foreach(CdbBeam beam in m_dslns)
			{
				if (beam.hasReinforcement())
				{
					List<CdbBeamRFC> rfc = beam.reinforcement(dc);
					if (rfc.Count > 0)
					{
                        // Unlike beams, one section, taken at position 0 with tolerance 0.1, is
                        // applied to every entry of the element.
                        var cs = beam.section(0, 0.1);
						int nq = cs.m_nq;

						if (nq > 0 && m_crossSections.ContainsKey(nq))
						{
							CdbCrossSection crSect = m_crossSections[nq];
							foreach (CdbBeamRFC rfcElem in rfc)
								for (int i = 0; i < m_nlayers; i++)
									rfcElem.setAsReq(i, crSect.aslSum(i));
						}
					}
				}
			}
		}
        /// <summary>
        /// Reads reinforcement information of Quad elements (Areas)
        /// </summary>
        /// <param name="dc">Reinforcement case</param>
		void initReinforcementQuads(int dc)
		{
			if (m_quads.Count < 1)
				return;

			var QuadRFC = m_cdb.readData<cs_quad_rfc>((int)ElementCode.quad + 61, dc);
			while (QuadRFC != null)
			{
				// Records numbered 0 are skipped here. readMaximunReinforcementQuad reads exactly
				// that record as the overall reinforcement.
				if (QuadRFC.Value.m_nr != 0)
				{
					if (!m_quadReinforcement.ContainsKey(dc))
						m_quadReinforcement[dc] = new Dictionary<int, CdbQuadRFC>();
                    CdbQuadRFC retVal = new CdbQuadRFC(dc);
					retVal.setData(QuadRFC.Value);

					// Keyed by design case and then by node number, as with quad forces.
					m_quadReinforcement[dc][QuadRFC.Value.m_nr] = retVal;
				}
				QuadRFC = m_cdb.readData<cs_quad_rfc>((int)ElementCode.quad + 61, dc, CdbReadWriteMode.Open);
			}
			foreach (CdbQuad quad in m_quads)
			{
				for (int i = 0 ; i < 4; i++)
				{
					CdbNode QNode = quad.node(i);
					if (QNode != null)
					{
						if (m_quadReinforcement.ContainsKey(dc) && m_quadReinforcement[dc].ContainsKey(QNode.Id))
							quad.insertReinforcement(m_quadReinforcement[dc][QNode.Id]);
					}
				}
			}
		}

		/// <summary>
		/// Query if the CDB has nodes
		/// </summary>
		public bool hasNodes()
		{
			return m_nodes.Count > 0;
		}
		/// <summary>
		/// Query if the CDB has beams
		/// </summary>
		public bool hasBeams()
		{
			return m_beams.Count > 0;
		}
		/// <summary>
		/// Query if the CDB has quads
		/// </summary>
		public bool hasQuads()
		{
			return m_quads.Count > 0;
		}
		/// <summary>
		/// Query if the CDB has results
		/// </summary>
		public bool hasResults()
		{
			return m_LoadCases.Count > 0;
		}
		/// <summary>
		/// Query if the CDB has C_000 or C_003 sofimsha structural model
		/// </summary>
		public bool hasStructuralSystem()
		{
			// Only structural points are counted.
			return m_structuralPoints.Count > 0;
		}
		public int icdb()
		{
			return m_cdb.getIndex();
		}

		/// <summary>
		/// Get the cross section from its ID
		/// </summary>
		public CdbCrossSection getCrossSection(int id)
		{
			if (m_crossSections.ContainsKey(id))
				return m_crossSections[id];
			return null;
		}

		/// <summary>
		/// val must point to at least packlen ints, which are copied into a new managed array.
		/// </summary>
		public static unsafe int[] intPtr2intArr(int* val, int packlen)
		{
			int[] data = new int[packlen];
			Marshal.Copy(new IntPtr(val), data, 0, packlen);
			return data;
		}

		#region compareCDBData

		/// <summary>
		/// Convert pointer to int32 to array of unsigned int32
		/// </summary>
		public static unsafe UInt32[] intPtr2int32Arr(int* val, int packlen)
        {
            int[] data = new int[packlen];
            Marshal.Copy(new IntPtr(val), data, 0, packlen);
            UInt32[] data32 = new UInt32[packlen];
            for (int i = 0; i < packlen; ++i)
                data32[i] = BitConverter.ToUInt32(BitConverter.GetBytes(data[i]), 0);
			return data32;
        }

        #endregion

        //Geometry query

        /// <summary>
        /// Get a node from its ID
        /// </summary>
        public CdbNode nodeByNr(Int32 i)
        {
            if (i < 0 || i >= m_inrx.Length)
                return null;
            // Subtract the one added in readNodes, so an entry of 0 becomes -1 and returns null.
            // m_inrx is only built by readNodes, so nodes must be read before this lookup is used.
            int n = m_inrx[i] - 1;
            if (n < 0 || n >= m_nodes.Count)
                return null;
            return m_nodes[n];
        }
        /// <summary>
        /// Get a node from its index
        /// </summary>
        public CdbNode nodeByInr(Int32 i)
        {
            if (i < 0 || i >= m_nodes.Count)
                return null;
            return m_nodes[i];
        }
        /// <summary>
        /// Get a beam from its ID
        /// </summary>
        public CdbBeam beamByNr(Int32 ibeam)
        {
            // Binary search over m_beams sorted ascending by Id, returning null when the id is
            // absent. Example with ids 3, 7, 12 and ibeam 8: mid 1 (7) moves low to 2, mid 2 (12)
            // moves high to 1, and high < low ends the search with null.
            int low = 0;
            int high = m_beams.Count - 1;
            // Upper middle: three entries give (0 + 2 + 1) / 2 = 1.
            int mid = (low + high + 1) / 2;
            if (high < low) return null;
            while (true)
            {
                if (ibeam > m_beams[mid].Id)
                    low = mid + 1;
                else if (ibeam < m_beams[mid].Id)
                    high = mid - 1;
                else
                    return m_beams[mid];
                mid = (low + high + 1) / 2;
                if (high < low)
                    break;
            }
            return null;
        }


        /// <summary>
        /// Get a dsln from its ID
        /// </summary>
        public CdbBeam dslnByNr(Int32 idsln)
        {
            // Same search over m_dslns, which must be sorted ascending by Id.
            int low = 0;
            int high = m_dslns.Count - 1;
            int mid = (low + high + 1) / 2;
            if (high < low) return null;
            while (true)
            {
                if (idsln > m_dslns[mid].Id)
                    low = mid + 1;
                else if (idsln < m_dslns[mid].Id)
                    high = mid - 1;
                else
                    return m_dslns[mid];
                mid = (low + high + 1) / 2;
                if (high < low)
                    break;
            }
            return null;
        }

        /// <summary>
        /// Get a beam from its index
        /// </summary>
        public CdbBeam beamByInr(Int32 i)
        {
            if (i < 0 || i >= m_beams.Count)
                return null;
            return m_beams[i];
        }

        /// <summary>
        /// Get the indices of the beams inside a sln
        /// </summary>
        public ElbenorPair<int, int> beamsAlongSLN(int isln)
        {
            // The returned pair is the stored object, not a copy.
            if (m_slnBeam.ContainsKey(isln))
                return m_slnBeam[isln];
            return null;
        }

		/// <summary>
		/// Get a quad from its ID
		/// </summary>
		private CdbQuad quadByNr(Int32 iquad)
        {
            // Same search over m_quads, which must be sorted ascending by Id.
            int low = 0;
            int high = m_quads.Count - 1;
            int mid = (low + high + 1) / 2;
            if (mid < 0) return null;
            while (true)
            {
                if (iquad > m_quads[mid].Id)
                    low = mid + 1;
                else if (iquad < m_quads[mid].Id)
                    high = mid - 1;
                else
                    return m_quads[mid];
                mid = (low + high + 1) / 2;
                if (high < low)
                    break;
            }
            return null;
        }
        /// <summary>
        /// Get a quad from its index
        /// </summary>
        public CdbQuad quadByInr(Int32 i)
        {
            if (i < 0 || i >= m_quads.Count)
                return null;
            return m_quads[i];
        }
        /// <summary>
        /// Get the indices of the quads inside a sre
        /// </summary>
        public ElbenorPair<int, int> quadsInsideSRE(int idsRe)
        {
            if (m_sReQuad.ContainsKey(idsRe))
                return m_sReQuad[idsRe];
            return null;
        }
        /// <summary>
        /// Get all the sre in the system
        /// </summary>
        public List<int> getSREInSystem()
        {
            // Only regions that own quads appear here, taken from the quad mapping, not every
            // region in m_structuralRegions.
            return m_sReQuad.Keys.ToList();
        }
        /// <summary>
        /// Get all the sln in the system
        /// </summary>
        public List<int> getSLInSystem ()
		{
			// Only lines that have beams appear here.
			return m_slnBeam.Keys.ToList ();
		}

        /// <summary>
        /// Read the Structural point from its ID
        /// </summary>
        public CdbStructuralPoint structuralPoint(int id)
        {
            if (m_structuralPoints.ContainsKey(id))
                return m_structuralPoints[id];
            return null;
        }
        /// <summary>
        /// Read the structural line from its ID
        /// </summary>
        public CdbStructuralLine structuralLine(int id)
        {
            if (m_structuralLines.ContainsKey(id))
                return m_structuralLines[id];
            return null;
        }
		/// <summary>
		/// Read the structural line from its GUID
		/// </summary>
		public List<CdbStructuralLine> structuralLineByGuid(string guid)
		{
			// Returns null for an unknown GUID. A known GUID may give an empty list when none of
			// its line numbers were read.
			if (m_guidSlnMapping.ContainsKey(guid))
			{
				List<int> slns = m_guidSlnMapping[guid];
				
				List<CdbStructuralLine> outLif = new List<CdbStructuralLine>();
				foreach (int i in slns)
				{
					var sln = structuralLine(i);
					if(sln != null)
						outLif.Add(sln);
				}

				return outLif;
			}
			return null;
		}
		/// <summary>
		/// Query if its a structural line
		/// </summary>
		public bool hasStructuralLine(string guid)
		{
			return m_guidSlnMapping.ContainsKey(guid);
		}

        /// <summary>
        /// Read the structural region from its ID
        /// </summary>
        public CdbStructuralRegion structuralRegion(int id)
        {
            if (m_structuralRegions.ContainsKey(id))
                return m_structuralRegions[id];
            return null;
        }
		/// <summary>
		/// Read the structural regions from its ID
		/// </summary>
		public List<CdbStructuralRegion> structuralRegionsByGuid(string guid)
		{
			if (m_guidSReMapping.ContainsKey(guid))
			{
				List<int> sres = m_guidSReMapping[guid];

				List<CdbStructuralRegion> outLif = new List<CdbStructuralRegion>();
				foreach (int i in sres)
				{
					var line = structuralRegion(i);
					if (line != null)
						outLif.Add(line);
				}

				return outLif;
			}
			return null;
		}
		/// <summary>
		/// Query if it is a structural region defined by its guid
		/// </summary>
		public bool hasStructuralRegion(string guid)
		{
			return m_guidSReMapping.ContainsKey(guid);
		}


		/// <summary>
		/// Read the structural point from its GUID
		/// </summary>
		public CdbStructuralPoint structuralPointByGuid(string guid)
		{
			if (m_guidSptMapping.ContainsKey(guid))
			{
				int i = m_guidSptMapping[guid];
				var spt = structuralPoint(i);
				if(spt != null)
					return spt;

			}
			return null;
		}
		/// <summary>
		/// Query if its a structural point
		/// </summary>
		public bool hasStructuralPoint(string guid)
		{
			return m_guidSptMapping.ContainsKey(guid);
		}
        /// <summary>
        /// Read the material of a determined cdb
        /// </summary>
        public CdbMaterial material(int id)
        {
            if (m_materials.ContainsKey(id))
                return m_materials[id];
            return null;
        }

        /// <summary>
        /// Read the index of the quad properties
        /// </summary>
        public int quadPropertiesIndex (int quadId, int qNode)
		{
            // m_quadProp is keyed by node number. This returns the position of the first
            // properties entry whose related quads contain quadId, or -1.
            if (!m_quadProp.ContainsKey(qNode))
                return -1;
            List<CdbQuadProperties> props = m_quadProp[qNode];
            for (int i = 0; i < props.Count; i++)
            {
                List<int> elems = props[i].relatedQuads();
                if (elems.Contains(quadId))
                    return i;
            }
            return -1;
		}
        /// <summary>
        /// Read the load case from its ID
        /// </summary>
        public CdbLoadCase loadCase(int id)
        {
            if(m_LoadCases.ContainsKey(id))
                return m_LoadCases[id];
            return null;
        }
        /// <summary>
        /// Read the Ids of the load cases in the system
        /// </summary>
        public List<int> loadCaseIds()
        {
            return m_LoadCases.Keys.ToList();
        }

        /// <summary>
        /// Read the element of the quad properties
        /// </summary>
        public int findRelatedQuadNode(int nodeId, int QuadId)
		{
			// Unlike quadPropertiesIndex, an unknown nodeId throws KeyNotFoundException, and no
			// match returns the list count rather than -1.
			int index = -1;
			for(index = 0; index < m_quadProp[nodeId].Count; index++)
			{
				var relatedQuads = m_quadProp[nodeId][index].relatedQuads();
				if (relatedQuads.Contains(QuadId))
					break;
			}

			return index;
		}

        /// <summary>
        /// Read the quad forces given an ID and a load case
        /// </summary>
        public CdbQuadForces getQuadForces(int nodeId, int lc)
        {
            if(m_quadForces.ContainsKey(lc) && m_quadForces[lc].ContainsKey(nodeId))
                return m_quadForces[lc][nodeId];
            return null;
        }
		/// <summary>
		/// Read the Reinforcement of a determined node given a design case
		/// </summary>
		public CdbQuadRFC getQuadReinforcement(int nodeId, int dc)
		{
			if (m_quadReinforcement.ContainsKey(dc) && m_quadReinforcement[dc].ContainsKey(nodeId))
				return m_quadReinforcement[dc][nodeId];
			return null;
		}
		/// <summary>
		/// Query if specific quad reinforcement exists
		/// </summary>
		public bool quadReinforcementExists(int dc)
		{
			return m_quadReinforcement.ContainsKey(dc);
		}
		/// <summary>
		/// Query if a design case exists
		/// </summary>
		public bool hasDesignCase(int dc, ElementCode code)
		{
			return m_DesignCases.ContainsKey(code) && m_DesignCases[code].Contains(dc);
		}

		/// <summary>
		/// The key is freed even when create throws, so every record read through here is released.
		/// The result of create is returned as is.
		/// </summary>
		static T createFromCdb<T>(BrareRio.DB.ICdb icdb, int kwh, int kwl, System.Func<BrareRio.DB.ICdb, int, int, T> create)
			where T : class
		{
			T retVal = default(T);
			try
			{
				retVal = create(icdb, kwh, kwl);
			}
			finally
			{
				icdb.free(kwh, kwl);
			}
			return retVal;
		}

		/// <summary>
		/// free uses the same second key that was passed to the reader, and runs after the read
		/// whatever its outcome.
		/// </summary>
		private void readDataFromCdb(int kwh, int dc, Action<int> read)
		{
			try
			{
				read (dc);
			}
			finally
			{
				m_cdb.free(kwh, dc);
			}

		}

		private void readDataFromCdb(int kwh, CdbLoadCase lc, Action<CdbLoadCase> read)
		{
			try
			{
				read(lc);
			}
			finally
			{
				m_cdb.free(kwh, lc.Id);
			}

		}

		/// <summary>
		/// readNodes and readGroups take two ints, so calls passing them resolve to this overload.
		/// </summary>
		private void readDataFromCdb(int kwh, int kwl, Action<int,int> read)
		{
			try
			{
				read(kwh, kwl);
			}
			finally
			{
				m_cdb.free(kwh, kwl);
			}

		}


        // Load cases and design cases methods -----------------------------------------------------------

        /// <summary>
        /// Read the Load cases from the cdb without reading the results
        /// </summary>
        public List<CdbLoadCase> readLoadCases()
		{

            // Unlike getLoadCases, there is no type filtering and nothing is cached in
            // m_LoadCases.
            List<CdbLoadCase> retVal = new List<CdbLoadCase>();
            if (m_cdb != null)
            {
                int kwh = 12;
                int kwl = 0;
                CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                while (kwh == 12)
                {
                    CdbLoadCase lc = createFromCdb<CdbLoadCase>(m_cdb, kwh, kwl, CdbLoadCase.newFromCdb);
					retVal.Add(lc);
                    CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                }
            }
			return retVal;
		}
        /// <summary>
        /// Read the design cases from the Cdb
        /// </summary>
        public Dictionary<ElementCode, List<(int Id, string Name)>> readDesignCases()
		{
            Dictionary<ElementCode, List<(int Id, string Name)>> retVal = new Dictionary<ElementCode, List<(int Id, string Name)>>();
            //beam reinforcement
            if (m_cdb != null)
            {
                retVal[ElementCode.beam] = new List<(int Id, string Name)>();
                //cs_beam_rf2
                int kwh = (int)ElementCode.beam + 6;
                int kwl = 0;
                CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                while (kwh == (int)ElementCode.beam + 6) 
                {
                    string cname = readReinforcementDesignCaseName(kwh, kwl);
                    retVal[ElementCode.beam].Add((kwl, cname));
                    CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                }
                //dslns reinforcement
                retVal[ElementCode.dslns] = new List<(int Id, string Name)>();
                kwh = (int)ElementCode.dslns + 6;
                kwl = 0;
                CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                while (kwh == (int)ElementCode.dslns + 6)
                {
                    string cname = readReinforcementDesignCaseName(kwh, kwl);
                    retVal[ElementCode.dslns].Add((kwl, cname));
                    CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                }
                //quad reinforcement
                retVal[ElementCode.quad] = new List<(int Id, string Name)>();
                kwh = (int)ElementCode.quad + 60;
                kwl = 0;
                CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                while (kwh == (int)ElementCode.quad + 60)
                {
                    string cname = readReinforcementDesignCaseName(kwh, kwl);
                    retVal[ElementCode.quad].Add((kwl, cname));
                    CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
                }
            }
            return retVal;
		}

        /// <summary>
        /// Read an individual reinforcement case name
        /// </summary>
        /// <param name="kwh">Element code of the reinforcement case to be read</param>
        /// <param name="kwl">Design case ID, reading specific design case names</param>
        public unsafe string readReinforcementDesignCaseName(int kwh, int kwl)
		{
            if (m_cdb == null)
                return null;

            string dcName = string.Empty;

            if (kwh == (int)ElementCode.beam + 6 || kwh == (int)ElementCode.dslns + 6)
            {
                cs_beam_rf0? dcBeamDslns = m_cdb.readData<cs_beam_rf0>(kwh, kwl);
                if (dcBeamDslns.HasValue)
                {
                    // Only the record numbered 0 holds the case name; otherwise the empty string
                    // is returned. null is returned only when there is no database.
                    if (dcBeamDslns.Value.m_nr == 0)
                    {
                        cs_beam_rf0 dcBeam = dcBeamDslns.Value;
                        dcName = Marshal.PtrToStringUni(new IntPtr(dcBeam.m_text));
                    }
                }
            }
            else if (kwh == (int)ElementCode.quad + 60)
            {
                cs_quad_ric? dc_para = m_cdb.readData<cs_quad_ric>(kwh, kwl);
                if (dc_para != null)
                {
                    if (dc_para.Value.m_nr == 0)
                    {
                        cs_quad_ric quadPara = dc_para.Value;
                        dcName = Marshal.PtrToStringUni(new IntPtr(quadPara.m_text));
                    }
                }
            }
            return dcName;
		}
        /// <summary>
        /// Read the maximun reinforcement request in a quad case, usefull to create material du
        /// </summary>
        public CdbQuadRFC readMaximunReinforcementQuad(int dc)
		{
            if (m_cdb == null)
                return null;
            int kwh = (int)ElementCode.quad + 61;
            int kwl = dc;
            try
            {
                cs_quad_rfc? qua_rei = m_cdb.readData<cs_quad_rfc>(kwh, kwl);
                while(qua_rei != null)
                {
                    // The record numbered 0 holds the overall quad reinforcement. The key is freed
                    // in finally, even on this early return.
                    if(qua_rei.Value.m_nr == 0)
                    {
                        //global quad reinforcement
                        CdbQuadRFC retVal = new CdbQuadRFC(dc);
                        retVal.setData(qua_rei.Value);
                        return retVal;
                    }
                    qua_rei = m_cdb.readData<cs_quad_rfc>(kwh, kwl, CdbReadWriteMode.Open);
                }
            }
            finally
            {
                m_cdb.free(kwh, kwl);
            }

            return null; 
        }

        public Dictionary<int, CdbMaterial> getMaterials()
        {
            // Read on the first call and cached afterwards. The returned dictionary is the
            // internal one, so changes by the caller affect this instance; the same holds for the
            // getters below.
            readMaterials();
			return m_materials;
        }

		public Dictionary<int, CdbPrestressingSchema> getPrestressingSchemas()
		{
			readPrestressingSchemes();
			return m_prestressingSchemas;
		}

		public Dictionary<string, List<CdbPlacement>> getPlacements()
		{
			readPlacements();
			return m_placements;
		}

        public Dictionary<int, CdbStructuralRegion> getStructuralAreas()
        {
            readStructuralRegions();
            return m_structuralRegions;
        }

		/// <summary>
		/// Query if there are structural areas defined in the document
		/// </summary>
		public bool hasStructuralAreas()
		{
			if (m_structuralRegions.Any())
				return true;
			// Probes the database without loading anything. getNextKey from (StrRe, 0) stays on
			// StrRe only if a region record exists.
			int kwh = (int)ElementCode.StrRe;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			return kwh == (int)ElementCode.StrRe;
		}
		/// <summary>
		/// Query if there are structural lines defined in the document
		/// </summary>
		public bool hasStructuralLines()
		{
			if (m_structuralLines.Any())
				return true;
			int kwh = (int)ElementCode.StrLine;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			return kwh == (int)ElementCode.StrLine;
		}
	}

}

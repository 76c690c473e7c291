/*
 * Builds in-memory views of structural points, lines and regions from records stored under a (kwh,
 * kwl) key pair in a DB.ICdb database. Each entity has a private constructor and a static
 * newFromCdb. That method reads every record for the key in sequence, overlays each one on an
 * explicit-layout union, and uses the record's id to fill the header, attached data or a GUID
 * string. It returns null unless a header record with id 0 was seen. CdbSptFootDef and
 * CdbSptSleeveProps wrap footing and sleeve records owned by a CdbStructuralPoint. Lines and
 * regions do not load their neighbours: callers link points to lines with setStructuralPoint and
 * lines to regions with insertOuterCurve and insertInnerCurve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// Class for structural attributes and model geometry.
    /// In this context it handles the footing of concrete structures.
    /// </summary>
    public class CdbSptFootDef
    {
        /// <summary>
        /// Number passed at construction, which is the owning point's kwl when CdbStructuralPoint
        /// creates it; SptNumber returns it, and it is independent of the record's own m_id.
        /// </summary>
        private int m_nr;
        /// <summary>
        /// Raw footing record; setData replaces it as a whole, so every property below reads from
        /// whichever record was set last.
        /// </summary>
        private AlvoRix.cs_gpt_foo m_data;

        public CdbSptFootDef(int id = 0)
        {
            m_nr = id;
            m_data = new AlvoRix.cs_gpt_foo();
        }

        public int SptNumber { get { return m_nr; } }

        public AlvoRix.cs_gpt_foo Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// This is the record id, not the point number: CdbStructuralPoint.HasFootingDenition
        /// treats 5 as meaning a footing record was loaded.
        /// </summary>
        public int Id { get { return m_data.m_id; } }

        public int Pos { get { return m_data.m_pos; } }

        public int Type { get { return m_data.m_type; } }

        public int Igp { get { return m_data.m_igp; } }

        /// <summary>
        /// Reference point / node number for a supported structure point
        /// </summary>
        public int Idr { get { return m_data.m_idr; } }

        public int Ir1 { get { return m_data.m_ir1; } }

        public int Mno { get { return m_data.m_mno; } }

        public int Mrf { get { return m_data.m_mrf; } }

        public int Nrsp { get { return m_data.m_nrsp; } }

        public double Bx { get { return m_data.m_bx; } }

        public double By { get { return m_data.m_by; } }

        /// <summary>
        /// Height, height difference
        /// </summary>
        public double Hi { get { return m_data.m_hi; } }

        /// <summary>
        /// Additional height (i.e. for blinding layer)
        /// </summary>
        public double Ha { get { return m_data.m_ha; } }

        public double Ex { get { return m_data.m_ex; } }

        public double Ey { get { return m_data.m_ey; } }

        public double Ez { get { return m_data.m_ez; } }

        public double Slho { get { return m_data.m_slho; } }

        public double Slhi { get { return m_data.m_slhi; } }

        public double Slwx { get { return m_data.m_slwx; } }

        public double Slwy { get { return m_data.m_slwy; } }

        public double Slgu { get { return m_data.m_slgu; } }

        public double Slgl { get { return m_data.m_slgl; } }

        /// <summary>
        /// Slope ∈ (-1.0, 1.0)
        /// </summary>
        public double SxT { get { return m_data.m_sxt; } }

        /// <summary>
        /// Slope ∈ (-1.0, 1.0)
        /// </summary>
        public double SyT { get { return m_data.m_syt; } }

        /// <summary>
        /// Slope ∈ (-1.0, 1.0)
        /// </summary>
        public double SxB { get { return m_data.m_sxb; } }

        /// <summary>
        /// Slope ∈ (-1.0, 1.0)
        /// </summary>
        public double SyB { get { return m_data.m_syb; } }

        /// <summary>
        /// Covering of the top surface of the foundation
        /// </summary>
        public double CovT { get { return m_data.m_covt; } }

        /// <summary>
        /// Covering of the bottom surface of the foundation
        /// </summary>
        public double CovB { get { return m_data.m_covb; } }

        /// <summary>
        /// Covering of the lateral surface of the foundation
        /// </summary>
        public double CovL { get { return m_data.m_covl; } }

        public double Clx { get { return m_data.m_clx; } }

        public double Cly { get { return m_data.m_cly; } }

        /// <summary>
        /// transformation Matrix
        /// </summary>
        public unsafe double[][] Xform()
        {
            // Copies the 3x3 float buffer m_t row by row into a new jagged double array, so
            // element [i][j] is m_t[i*3+j]; for example [1][2] takes m_t[5]. Each call returns a
            // fresh array, so changing it does not alter the record.
            var xform = new double[3][] { new double[3], new double[3], new double[3] };

            unsafe
            {
                // fixed pins the inline buffer so it can be indexed through a pointer for the
                // duration of the copy.
                fixed (float* tmp = m_data.m_t)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        for (int j = 0; j < 3; ++j)
                        {
                            xform[i][j] = tmp[i * 3 + j];
                        }
                    }
                }
            }

            return xform;
        }

        /// <summary>
        /// CdbStructuralPoint.newFromCdb calls this for each record with id 5, so when several such
        /// records exist the last one read wins.
        /// </summary>
        public void setData(AlvoRix.cs_gpt_foo data)
        {
            m_data = data;
        }
    } // CdbSptFootDef



    /// <summary>
    /// Class for structural attributes and model geometry.
    /// In this context it handles the sleeve properties of concrete structures.
    /// </summary>
    public class CdbSptSleeveProps
    {
        /// <summary>
        /// Number passed at construction, which is the owning point's kwl when CdbStructuralPoint
        /// creates it.
        /// </summary>
        private int m_nr;
        private AlvoRix.cs_gpt_slp m_data;

        public CdbSptSleeveProps(int id = 0)
        {
            m_nr = id;
            m_data = new AlvoRix.cs_gpt_slp();
        }

        public int SptNumber { get { return m_nr; } }

        public AlvoRix.cs_gpt_slp Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Record id; HasSleeveProperties on the owning point tests it against 1006.
        /// </summary>
        public int Id { get { return m_data.m_id; } }

        /// <summary>
        /// Reference point / node number for a sleeve
        /// </summary>
        public int Ir1 { get { return m_data.m_ir1; } }

        /// <summary>
        /// Reference point / node number for a sleeve
        /// </summary>
        public int Ir2 { get { return m_data.m_ir2; } }

        /// <summary>
        /// Reference point / node number for a sleeve
        /// </summary>
        public int Ir3 { get { return m_data.m_ir3; } }

        public double Hswo { get { return m_data.m_hswo; } }

        public double Hswi { get { return m_data.m_hswi; } }

        public double Wxwu { get { return m_data.m_wxwu; } }

        public double Wywu { get { return m_data.m_wywu; } }

        public double Wxwl { get { return m_data.m_wxwl; } }

        public double Wywl { get { return m_data.m_wywl; } }

        public double Wxgu { get { return m_data.m_wxgu; } }

        public double Wygu { get { return m_data.m_wygu; } }

        public double Wxgl { get { return m_data.m_wxgl; } }

        public double Wygl { get { return m_data.m_wygl; } }

        /// <summary>
        /// Called by CdbStructuralPoint.newFromCdb for each record with id 1006; a later record
        /// overwrites an earlier one.
        /// </summary>
        public void setData(AlvoRix.cs_gpt_slp data)
        {
            m_data = data;
        }
    } // CdbSptSleeveProps



    /// <summary>
    /// Class for structural point geometry.
    /// </summary>
    public class CdbStructuralPoint
    {
        /// <summary>
        /// Key pair that newFromCdb reads records under; m_kwl also serves as Id.
        /// </summary>
        private int m_kwh;
        private int m_kwl;
        /// <summary>
        /// Header record; the constructor sets its m_id to -1 so that newFromCdb can tell whether a
        /// record with id 0 was read.
        /// </summary>
        private AlvoRix.cs_gpt m_data;
        private CdbSptFootDef m_footingData;
        private CdbSptSleeveProps m_footingSleeve;
        /// <summary>
        /// Reinforcement records by type, at most one per type; a later record of the same type
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<CdbSptFootRfc.FootingReinforcementType, CdbSptFootRfc> m_footingRfc;

        /// <summary>
        /// Stays empty unless a record with id 999 is read.
        /// </summary>
        private string m_guid;

        private CdbStructuralPoint(int kwh, int kwl)
        {
            m_kwh = kwh;
            m_kwl = kwl;
            m_data = new AlvoRix.cs_gpt();
            // The footing and sleeve wrappers exist even when no such records are stored;
            // HasFootingDenition and HasSleeveProperties tell whether they were filled.
            m_footingData = new CdbSptFootDef(kwl);
            m_footingSleeve = new CdbSptSleeveProps(kwl);
            m_footingRfc = new Dictionary<CdbSptFootRfc.FootingReinforcementType, CdbSptFootRfc>();

            m_data.m_id = -1;

            m_guid = string.Empty;
        }

        public static unsafe CdbStructuralPoint newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var cpt = new CdbStructuralPoint(kwh, kwl);

            // The first readData call fetches the first record for the key, and each NextRecord
            // call fetches the following one until a call returns no value. Every record is read
            // into the union and dispatched on the id seen through the cs_gpt view.
            for (var dat = DB.CdbHelper.readData<U_structuralPoint>(icdb, kwh, kwl); dat.HasValue; dat = DB.CdbHelper.readData<U_structuralPoint>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                var id = dat.Value.cdbPt.m_id;

                switch (id)
                {
                    case 0: // structural point
                        cpt.m_data = dat.Value.cdbPt;
                        break;
                    case 5: // footing definition
                        // The footing record is taken from the footingPt view of the same union
                        // bytes and stored in the wrapper the constructor created.
                        cpt.FootingDenition.setData(dat.Value.footingPt);
                        break;
                    case 1005: // footing reinforcement
                        // m_type of the reinforcement record is cast to the enum to choose the
                        // dictionary slot. A new CdbSptFootRfc is created each time, so a repeated
                        // type discards the earlier object.
                        var type = (CdbSptFootRfc.FootingReinforcementType)(dat.Value.footingRfc.m_type);
                        cpt.m_footingRfc[type] = new CdbSptFootRfc(kwl);
                        cpt.m_footingRfc[type].setData(dat.Value.footingRfc);
                        break;
                    case 1006: // footing sleeve properties
                        cpt.SleeveProperties.setData(dat.Value.footingSleeve);
                        break;
                    case 999: // unique identifier
                        var guidBlock = dat.Value.uid;
                        // The GUID is read from m_idbim as an int array whose length follows from
                        // the size of the record: cnt = (size - 4) / 4 - 1, capped at 256. For a
                        // size of 48 bytes that gives 44 / 4 - 1 = 10 ints, which cunpack then
                        // turns into the string.
                        var size = System.Runtime.InteropServices.Marshal.SizeOf(guidBlock);
                        var cnt = Math.Min((size - 4) / 4 - 1, 256);
                        var guidV = SystemCdb.intPtr2intArr(guidBlock.m_idbim, cnt);
                        var guid = DB.CdbHelper.cunpack(guidV);
                        cpt.m_guid = guid;
                        break;
                    default:
                        break;
                }
            }

            // Without a header record the point is rejected and the caller gets null, even if
            // footing, reinforcement or GUID records were read.
            if (cpt.m_data.m_id != 0)
            {
                return null;
            }

            return cpt;
        }

        /// <summary>
        /// True only once a record with id 5 has been passed to the footing wrapper's setData.
        /// </summary>
        public bool HasFootingDenition
        {
            get { return m_footingData.Id == 5; }
        }

        public bool HasSleeveProperties
        {
            // True only once a record with id 1006 has been passed to the sleeve wrapper's
            // setData.
            get { return m_footingSleeve.Id == 1006; }
        }

        /// <summary>
        /// True once at least one record with id 1005 was read.
        /// </summary>
        public bool HasFootingReinforcement
        {
            get { return m_footingRfc.Count > 0; }
        }

        public unsafe double[][] localCoordSystem()
        {

            // Same copy as CdbSptFootDef.Xform but from the point's own header m_t: entry [i][j]
            // is m_t[i*3+j], widened from float to double.
            var localExz = new double[3][] { new double[3], new double[3], new double[3] };

            unsafe
            {
                fixed (float* tmp = m_data.m_t)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        for (int j = 0; j < 3; ++j)
                        {
                            localExz[i][j] = tmp[i * 3 + j];
                        }
                    }
                }
            }

            return localExz;

        }


        public unsafe double[] geometry()
        {
            // Returns the first three floats of m_xyz as doubles in a new array; the record itself
            // is not changed.
            var xyz = new double[3];

            unsafe
            {
                fixed (float* tmp = m_data.m_xyz)
                {
                    xyz[0] = *(tmp + 0);
                    xyz[1] = *(tmp + 1);
                    xyz[2] = *(tmp + 2);
                }
            }

            return xyz;

        }


        public AlvoRix.cs_gpt Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Gets the footing geometry properties associated with this structural point.
        /// </summary>
        public CdbSptFootDef FootingDenition
        {
            get { return m_footingData; }
        }

        /// <summary>
        /// Gets the footing sleeve properties associated with this structural point.
        /// </summary>
        public CdbSptSleeveProps SleeveProperties
        {
            get { return m_footingSleeve; }
        }

        /// <summary>
        /// Id is the kwl the point was loaded under, not m_data.m_id, which is 0 for every point
        /// newFromCdb returns.
        /// </summary>
        public int Id { get { return m_kwl; } }

        /// <summary>
        /// Gets the unique identifier (UID according to IDBIM) for this structural point in the model context.
        /// </summary>
        public string Guid { get { return m_guid; } }


        /// <summary>
        /// Returns null both when no reinforcement was loaded and when the requested type is
        /// absent, so callers must check the result.
        /// </summary>
        public CdbSptFootRfc getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType type)
        {
            if (!HasFootingReinforcement)
            {
                return null;
            }
            if (!m_footingRfc.ContainsKey(type))
            {
                return null;
            }

            return m_footingRfc[type];
        }

        /// <summary>
        /// Every view starts at offset 0, so the union is as large as its largest view and one
        /// readData call can hold whichever record kind comes next; the id decides which view holds
        /// meaningful data.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct U_structuralPoint
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gpt cdbPt;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gpt_foo footingPt;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gpt_frr footingRfc;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gpt_slp footingSleeve;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_spt_guid uid;
        }
    } // CdbStructuralPoint



    /// <summary>
    /// Class for structural line geometry.
    /// </summary>
    public class CdbStructuralLine
    {
        /// <summary>
        /// Key pair the line's records are stored under; m_kwl is also returned as Id.
        /// </summary>
        private int m_kwh;
        private int m_kwl;
        private AlvoRix.cs_gln m_data;
        /// <summary>
        /// Beam properties; m_id starts at 0 and becomes 101 only when a record with that id is
        /// read, which hasBeam and the exz helpers test.
        /// </summary>
        private AlvoRix.cs_sln_beam m_properties;

        private string m_guid;

        /// <summary>
        /// Points attached by location through setStructuralPoint; newFromCdb does not fill this
        /// dictionary.
        /// </summary>
        private Dictionary<CdbBeam.Location, CdbStructuralPoint> m_strPts;

        private CdbStructuralLine(int kwh, int kwl)
        {
            m_kwh = kwh;
            m_kwl = kwl;
            m_data = new AlvoRix.cs_gln();
            m_data.m_id = -1;
            m_properties = new AlvoRix.cs_sln_beam();
            m_properties.m_id = 0;

            m_guid = string.Empty;

            m_strPts = new Dictionary<CdbBeam.Location, CdbStructuralPoint>();
        }

        public AlvoRix.cs_gln Data { get { return m_data; } }

        public int Id { get { return m_kwl; } }

        public bool hasBeam()
        {
            var nq = 0; // id for cross section
            // Only the first entry of the m_nq buffer is read. A line has a beam when a record
            // with id 101 was loaded and this id is positive; for example m_nq[0] = 0 gives false.
            unsafe { fixed (int* tmp = m_properties.m_nq) { nq = *tmp; } }
            return m_properties.m_id == 101 && 0 < nq;
        }

        /// <summary>
        /// Gets the unique identifier (UID according to IDBIM) for this structural line in the model context.
        /// </summary>
        public string Guid { get { return m_guid; } }

        public unsafe int crossSectionId(int i = 0)
        {
            // Only indices 0 and 1 are read from m_nq; any other index returns 0, which hasBeam
            // treats as no cross section.
            if (0 <= i && i < 2)
            {
                var nq = 0; // id for cross section
                unsafe { fixed (int* tmp = m_properties.m_nq) { nq = *(tmp + i); } }
                //return the id of the cross section
                return nq;
            }

            return 0;
        }

        public static unsafe CdbStructuralLine newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var cln = new CdbStructuralLine(kwh, kwl);

            // Same record loop as CdbStructuralPoint.newFromCdb, dispatching on the id seen
            // through the cs_gln view: 0 gives the header, 101 the beam properties and 999 the
            // GUID, while other ids are skipped.
            for (var dat = DB.CdbHelper.readData<U_structuralLine>(icdb, kwh, kwl); dat.HasValue; dat = DB.CdbHelper.readData<U_structuralLine>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                var id = dat.Value.cdbLn.m_id;

                switch (id)
                {
                    case 0: cln.m_data = dat.Value.cdbLn; break;
                    case 101: cln.m_properties = dat.Value.slnBeam; break;
                    case 999:
                        var guidBlock = dat.Value.uid;
                        var size = System.Runtime.InteropServices.Marshal.SizeOf(guidBlock);
                        // Same GUID length rule as for points: the int count comes from the size
                        // of the cs_sln_guid view and is capped at 256.
                        var cnt = Math.Min((size - 4) / 4 - 1, 256);
                        var guidV = SystemCdb.intPtr2intArr(guidBlock.m_idbim, cnt);
                        var guid = DB.CdbHelper.cunpack(guidV);
                        cln.m_guid = guid;
                        break;
                    default: break;
                }
            }

            // A line without a header record yields null.
            if (cln.m_data.m_id != 0)
            {
                return null;
            }

            return cln;
        }

        private double[] globalExzStart()
        {
            var exzGlobal = new double[3];

            // Without a beam record the result stays all zeros, [0, 0, 0].
            if (m_properties.m_id != 101)
            {
                return exzGlobal;
            }

            exzGlobal[0] = m_properties.m_exa;
            exzGlobal[1] = m_properties.m_eya;
            exzGlobal[2] = m_properties.m_eza;

            return exzGlobal;
        }

        private double[] globalExzEnd()
        {
            var exzGlobal = new double[3];

            if (m_properties.m_id != 101)
            {
                return exzGlobal;
            }

            // globalExzEnd reads the e-suffixed fields where globalExzStart reads the a-suffixed
            // ones.
            exzGlobal[0] = m_properties.m_exe;
            exzGlobal[1] = m_properties.m_eye;
            exzGlobal[2] = m_properties.m_eze;

            return exzGlobal;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct U_structuralLine
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gln cdbLn;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_sln_beam slnBeam;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_sln_guid uid;
        }




        /// <summary>
        /// A later call with the same location replaces the earlier point, and null is stored as
        /// given.
        /// </summary>
        public void setStructuralPoint(CdbBeam.Location loc, CdbStructuralPoint pt)
        {
            m_strPts[loc] = pt;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when no point was set for loc.
        /// </summary>
        public CdbStructuralPoint structuralPoint(CdbBeam.Location loc)
        {
            return m_strPts[loc];
        }

    } // CdbStructuralLine




    /// <summary>
    /// Class for structural region geometry.
    /// </summary>
    public class CdbStructuralRegion
    {
        /// <summary>
        /// Key pair for the region's records; m_kwl also serves as Id.
        /// </summary>
        private int m_kwh;
        private int m_kwl;
        private AlvoRix.cs_gar m_data;

        private string m_guid;

        /// <summary>
        /// Holds the m_ng values from records with ids 1 and 2, in read order and with duplicates
        /// kept. The matching CdbStructuralLine objects are added separately through
        /// insertOuterCurve and insertInnerCurve.
        /// </summary>
        private List<int> m_outerBoundary;
        private List<int> m_innerBoundary;
        private List<CdbStructuralLine> m_outerGeometry;
        private List<CdbStructuralLine> m_innerGeometry;

        private CdbStructuralRegion(int kwh, int kwl)
        {
            m_kwh = kwh;
            m_kwl = kwl;
            m_data = new AlvoRix.cs_gar();
            m_data.m_id = -1;

            m_guid = string.Empty;

            m_outerBoundary = new List<int>();
            m_innerBoundary = new List<int>();
            m_outerGeometry = new List<CdbStructuralLine>();
            m_innerGeometry = new List<CdbStructuralLine>();
        }

        public AlvoRix.cs_gar Data { get { return m_data; } }

        public int Id { get { return m_kwl; } }

        /// <summary>
        /// Gets the associated material identifier.
        /// </summary>
        public int materialId()
        {
            return m_data.m_nom;
        }

        /// <summary>
        /// Gets the associated group identifier.
        /// </summary>
        public int groupNr()
        {
            return m_data.m_nog;
        }

        /// <summary>
        /// Gets the unique identifier (UID according to IDBIM) for this structural region in the model context.
        /// </summary>
        public string Guid { get { return m_guid; } }


        public void insertOuterCurve(CdbStructuralLine ln)
        {
            m_outerGeometry.Add(ln);
        }

        public void insertInnerCurve(CdbStructuralLine ln)
        {
            m_innerGeometry.Add(ln);
        }

        /// <summary>
        /// This and the other three list getters return the live internal lists, so changes made by
        /// a caller show up in the region.
        /// </summary>
        public List<CdbStructuralLine> outerGeometry()
        {
            return m_outerGeometry;
        }

        public List<CdbStructuralLine> innerGeometry()
        {
            return m_innerGeometry;
        }

        public List<int> outerBoundary()
        {
            return m_outerBoundary;
        }

        public List<int> innerBoundary()
        {
            return m_innerBoundary;
        }

        public static unsafe CdbStructuralRegion newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var reg = new CdbStructuralRegion(kwh, kwl);

            // Each record's id, read through the cs_gar view, picks the action: 0 sets the header,
            // 1 and 2 append a boundary number, 999 sets the GUID, and any other id is ignored.
            for (var dat = DB.CdbHelper.readData<U_structuralRegion>(icdb, kwh, kwl); dat.HasValue; dat = DB.CdbHelper.readData<U_structuralRegion>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                var ind = dat.Value;
                if (ind.cdbRe.m_id == 0)
                    reg.m_data = ind.cdbRe;
                else if (ind.cdbRe.m_id == 1)
                    reg.m_outerBoundary.Add(ind.outBound.m_ng);
                else if (ind.cdbRe.m_id == 2)
                    reg.m_innerBoundary.Add(ind.inBound.m_ng);
                else if (ind.cdbRe.m_id == 999)
                {
                    var guidBlock = ind.uid;
                    var size = System.Runtime.InteropServices.Marshal.SizeOf(guidBlock);
                    var cnt = Math.Min((size - 4) / 4 - 1, 256);
                    var guidV = SystemCdb.intPtr2intArr(guidBlock.m_idbim, cnt);
                    var guid = DB.CdbHelper.cunpack(guidV);
                    reg.m_guid = guid;
                }
            }

            // A region with no header record returns null, discarding any boundaries read.
            if (reg.m_data.m_id != 0)
            {
                return null;
            }

            return reg;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct U_structuralRegion
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gar cdbRe;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gar_boun outBound;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_gar_hole inBound;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_sar_guid uid;
        };
    } // CdbStructuralRegion
}

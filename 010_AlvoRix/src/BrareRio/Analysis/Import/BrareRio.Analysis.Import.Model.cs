/*
 * Loads material and prestressing-tendon definitions from records stored under a (kwh, kwl) key
 * pair in a DB.ICdb database. Each static newFromCdb walks all records for the key, overlays each
 * on an explicit-layout union and dispatches on its id, returning null unless the required records
 * were found. CdbMaterial classifies the material by the m_type of its property record and keeps
 * that record in its own union. CdbPrestressingSchema combines a header record with a schema
 * record and decodes their text fields as UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Analysis.Import
{
    public class CdbMaterial
    {
        private int m_kwh;
        private int m_kwl;
        private string m_name;
        private AlvoRix.cs_mat m_data;
        /// <summary>
        /// Property record kept in its own union; which view holds valid data follows CdbType.
        /// </summary>
        private U_materialData m_properties;

        /// <summary>
        /// Concrete and Steel equal 1000 and 2000, the lower bounds newFromCdb uses when it sorts
        /// the m_type of a record with id 1.
        /// </summary>
        [Flags]
        public enum ConcreteType
        {
            Concrete = 1000,
            Standard = 0,
            LightWeight = 1,
            Prestressing = 2,
            ElasticNoTension = 4
        };

        [Flags]
        public enum SteelType
        {
            Steel = 2000,
            ReinforcingSteel = 0,
            PrestressingSteel = 1,
            StructuralSteel = 2,
            AluminiumPlates = 3,
            AluminiumGeneral = 4,
            AluminiumCast = 5
        };

        /// <summary>
        /// Of these values, newFromCdb sets only Undefined, Concrete and Metallic.
        /// </summary>
        public enum MaterialType
        {
            Undefined = 0,
            Nonlinear = 1,
            Soil = 2,
            Fluid = 3,
            Glass = 4,
            Composite = 5,
            Concrete = 6,
            Metallic = 7,
            Fibres = 8,
            Masonry = 9,
        }

        private CdbMaterial(int kwh, int kwl)
        {
            m_kwh = kwh;
            m_kwl = kwl;
            m_data = new AlvoRix.cs_mat();
            m_data.m_id = -1;

            m_name = string.Empty;
            CdbType = MaterialType.Undefined;
            m_properties = new U_materialData();
        }

        public AlvoRix.cs_mat Data { get { return m_data; } }

        public int Id { get { return m_kwl; } }

        public string Name { get { return m_name; } }

        public MaterialType CdbType { get; private set; }

        /// <summary>
        /// conc() and steel() read the same bytes through different views, so conc() is meaningful
        /// only when CdbType is Concrete and steel() only when it is Metallic.
        /// </summary>
        public AlvoRix.cs_mat_conc conc() { return m_properties.mat_conc; }

        public AlvoRix.cs_mat_stee steel() { return m_properties.mat_steel; }

        public static unsafe CdbMaterial newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var cln = new CdbMaterial(kwh, kwl);

            for (var dat = DB.CdbHelper.readData<U_materialData>(icdb, kwh, kwl); dat.HasValue; dat = DB.CdbHelper.readData<U_materialData>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                switch (dat.Value.mat_0.m_id)
                {
                    case 0: // MaterialData.id = 0
                        cln.m_data = dat.Value.mat_0;
                        // The record is copied into a local so the address of its title buffer can
                        // be taken; PtrToStringUni reads UTF-16 characters from there up to the
                        // first null character.
                        var tdat = dat.Value.mat_0;
                        var title = System.Runtime.InteropServices.Marshal.PtrToStringUni(new IntPtr(&tdat.m_title.FixedElementField));
                        cln.m_name = title;
                        break;
                    case 1: // MaterialData.id = 1
                        // m_type picks the view: below 1000 the generic cs_mat_cons, 1000 to 1999
                        // concrete, and 2000 to 2999 steel; for example 1002 gives Concrete. A
                        // value of 3000 or more leaves both m_properties and CdbType unchanged.
                        if (1000 > dat.Value.mat_cons.m_type)
                        {
                            cln.m_properties.mat_cons = dat.Value.mat_cons;
                            cln.CdbType = MaterialType.Undefined;
                        }
                        else if (2000 > dat.Value.mat_cons.m_type)
                        {
                            cln.m_properties.mat_conc = dat.Value.mat_conc;
                            cln.CdbType = MaterialType.Concrete;
                        }
                        else if (3000 > dat.Value.mat_cons.m_type)
                        {
                            cln.m_properties.mat_steel = dat.Value.mat_steel;
                            cln.CdbType = MaterialType.Metallic;
                        }
                        break;
                    default:
                        break;
                }
            }

            // A material without a header record (id 0) yields null.
            if (cln.m_data.m_id != 0)
            {
                return null;
            }

            return cln;
        }


        [StructLayout(LayoutKind.Explicit)]
        private struct U_materialData
        {
            [FieldOffset(0)]
            public AlvoRix.cs_mat mat_0;
            [FieldOffset(0)]
            public AlvoRix.cs_mat_cons mat_cons;
            [FieldOffset(0)]
            public AlvoRix.cs_mat_conc mat_conc;
            [FieldOffset(0)]
            public AlvoRix.cs_mat_stee mat_steel;
        };

    } // CdbMaterial  



    public class CdbPrestressingSchema
    {
        private int m_kwh;
        private int m_kwl;
        private string m_designation;
        private string m_text;
        private AlvoRix.cs_tend m_data;
        private AlvoRix.cs_tend_1 m_properties;

        private CdbPrestressingSchema(int kwh, int kwl)
        {
            m_kwh = kwh;
            m_kwl = kwl;
            m_data = new AlvoRix.cs_tend();
            // Both ids start at -1 so the final check can tell whether records 0 and 1 were read.
            m_data.m_id0 = -1;
            m_properties = new AlvoRix.cs_tend_1();
            m_properties.m_id0 = -1;

            m_designation = string.Empty;
            m_text = string.Empty;

            Material = 0;
        }

        public AlvoRix.cs_tend Data { get { return m_data; } }

        public AlvoRix.cs_tend_1 Properties { get { return m_properties; } }

        public int Id { get { return m_kwl; } }

        public int Key { get { return m_data.m_key; } }

        public double D_in { get { return m_properties.m_di; } }

        public double D_out { get { return m_properties.m_da; } }

        public string Designation { get { return m_designation; } }

        public string Name { get { return m_text; } }

        /// <summary>
        /// newFromCdb sets this from m_id2 of record 0 and from m_mnr of record 1, so the record
        /// read last wins; callers can also overwrite it through the public setter.
        /// </summary>
        public int Material { get; set; }

        public static unsafe CdbPrestressingSchema newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var cln = new CdbPrestressingSchema(kwh, kwl);

            for (var dat = DB.CdbHelper.readData<U_tendonData>(icdb, kwh, kwl); dat.HasValue; dat = DB.CdbHelper.readData<U_tendonData>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                switch (dat.Value.tend_0.m_id0)
                {
                    case 0:
                        cln.m_data = dat.Value.tend_0;
                        cln.Material = dat.Value.tend_0.m_id2;

                        var tdat = dat.Value.tend_0;
                        // Reads a null-terminated UTF-16 string starting at m_txt of the local
                        // copy.
                        var text = System.Runtime.InteropServices.Marshal.PtrToStringUni(new IntPtr(tdat.m_txt));
                        cln.m_text = text;
                        break;
                    case 1:
                        cln.m_properties = dat.Value.prestressing_schema;
                        cln.Material = dat.Value.prestressing_schema.m_mnr;
                        var pdat = dat.Value.prestressing_schema;
                        var designation = System.Runtime.InteropServices.Marshal.PtrToStringUni(new IntPtr(pdat.m_txt));
                        cln.m_designation = designation;
                        break;
                    default:
                        break;
                }
            }

            // Both the header (id0 0) and the schema record (id0 1) must be present; otherwise
            // null is returned.
            if (cln.m_data.m_id0 != 0 || cln.m_properties.m_id0 != 1)
            {
                return null;
            }

            return cln;
        }

        /// <summary>
        /// All four views overlay offset 0; records with any id0 other than 0 or 1 are read into
        /// the union but skipped by the switch.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct U_tendonData
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_tend tend_0;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_tend_1 prestressing_schema;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_tend_2 anchor;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public AlvoRix.cs_tend_3 jack;
        };

    } // CdbPrestressingSchema
}

/*
 * Defines managed containers for column design input and output: nominal-curvature settings,
 * per-plane column design settings, column system geometry, single loads grouped into load cases,
 * and two result records. Each class exposes public fields and gives them defaults in its
 * constructor. None holds a native pointer, so Dispose and the finalizers release nothing, with
 * one exception: SingleLoad's Dispose(true) drops its magnitude array. LoadCaseData gathers
 * SingleLoad objects in its forces list. ResultNmc and ResultNmcUI add read-only properties over
 * their fields, and both format the load case number as a decimal string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace elbenor.desi.wrapper
{
    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.NominalCurvatureData"/>.
    /// </summary>
    public class NominalCurvatureData : IDisposable
    {
        #region Fields
        public double phi_infinite;
        public double cy;
        public double cz;
        public int cr_emin;
        public int cr_Ac;
        public bool buckle_in_xy_plane;
        public bool buckle_in_xz_plane;
        #endregion

        #region Constructor

        /// <summary>
        /// Starts phi_infinite at 0.0, cy and cz at the same 9.869604, cr_emin at -1 and cr_Ac at
        /// 0, with both buckling planes enabled. Any default is overridden by writing the field
        /// after construction.
        /// </summary>
        public NominalCurvatureData()
        {
            this.phi_infinite = 0.0;
            this.cy = 9.869604;
            this.cz = 9.869604;
            this.cr_emin = -1;
            this.cr_Ac = 0;
            this.buckle_in_xy_plane = true;
            this.buckle_in_xz_plane = true;
        }
        #endregion

        #region Destructor
        ~NominalCurvatureData()
        {
        }
        #endregion

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.ColumnDesignData"/>.
    /// </summary>
    public class ColumnDesignData : IDisposable
    {
        #region Fields
        /// <summary>
        /// Settings come in pairs, one for the xy plane and one for the xz plane, such as type_xy
        /// and type_xz or betay and betaz. The constructor gives both members of each pair the same
        /// default.
        /// </summary>
        public int type_xy;
        public int type_xz;
        public double betay;
        public double betaz;
        public bool manual_eixy;
        public bool manual_eixz;
        public double eixy;
        public double eixz;
        public int columns_xy;
        public int columns_xz;
        #endregion

        #region Constructor

        public ColumnDesignData()
        {
            this.type_xy = 0;
            this.type_xz = 0;
            this.betay = 2.0;
            this.betaz = 2.0;
            this.manual_eixy = false;
            this.manual_eixz = false;
            this.eixy = 0.0;
            this.eixz = 0.0;
            this.columns_xy = 1;
            this.columns_xz = 1;
        }
        #endregion

        #region Destructor
        ~ColumnDesignData()
        {
        }
        #endregion

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.ColumnSystemData"/>.
    /// </summary>
    public class ColumnSystemData : IDisposable
    {
        #region Fields

        public int sln_id;

        public int section_id;

        public double elevation_top;

        public double elevation_bottom;
        #endregion

        #region Constructor

        /// <summary>
        /// All four values start at zero, so an unset instance has ids of 0 and equal top and
        /// bottom elevations.
        /// </summary>
        public ColumnSystemData()
        {
            sln_id = 0;
            section_id = 0;
            elevation_top = 0;
            elevation_bottom = 0;
        }
        #endregion

        #region Destructor
        ~ColumnSystemData()
        {
        }
        #endregion

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.SingleLoad"/>.
    /// </summary>
    public class SingleLoad : IDisposable
    {
        #region Fields
        /// <summary>
        /// magnitude is created with six entries, each 0.0. After Dispose it is null, so indexing
        /// it then throws NullReferenceException.
        /// </summary>
        public double[] magnitude;
        public double elevation;
        #endregion

        #region Constructor

        public SingleLoad()
        {
            magnitude = new double[6];
            elevation = 0.0;
            for (int i = 0; i < 6; i++)
            {
                magnitude[i] = 0.0;
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// The finalizer does not call Dispose, so only an explicit Dispose drops the magnitude
        /// array.
        /// </summary>
        ~SingleLoad()
        {
        }
        #endregion

        #region Private members
        private void DeleteManagedObject()
        {
            magnitude = null;
        }
        #endregion

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Managed state is cleared only when disposing is true, which is the call Dispose()
            // makes. A false argument releases nothing.
            if (disposing)
            {
                DeleteManagedObject();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.LoadCaseData"/>.
    /// </summary>
    public class LoadCaseData : IDisposable
    {
        #region Fields
        /// <summary>
        /// name is not assigned by the constructor and stays null until set. forces starts as an
        /// empty list that callers fill with SingleLoad items.
        /// </summary>
        public string name;
        public int id;
        public LoadCaseType type;
        public List<SingleLoad> forces;
        public double propMy;
        public double propMz;
        #endregion

        #region Constructor

        public LoadCaseData()
        {
            this.id = 0;
            this.type = LoadCaseType.Undefined;
            this.forces = new List<SingleLoad>();
            this.propMy = 1.0;
            this.propMz = 1.0;
        }
        #endregion

        #region Destructor

        ~LoadCaseData()
        {
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Disposing a load case leaves the SingleLoad objects in forces untouched. Each one keeps
        /// its magnitude array until its own Dispose is called.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.ResultNmc"/>.
    /// </summary>
    public class ResultNmc : IDisposable
    {
        #region Fields
        public int loadcase_id;
        public double kr;
        public double kphi;
        public double e0;
        public double ei;
        public double e2;
        public int mode;
        public double n_ed;
        public double m_ed;
        public double lambda;
        public double _as;
        /// <summary>
        /// biaxial_bending is not set in the constructor, so it keeps the int default of 0.
        /// </summary>
        public int biaxial_bending;
        #endregion

        #region Constructor

        /// <summary>
        /// loadcase_id starts at 1 and kr at 1.0. Every other numeric field starts at 0.
        /// </summary>
        public ResultNmc()
        {
            this.loadcase_id = 1;
            this.kr = 1.0;
            this.kphi = 0.0;
            this.e0 = 0.0;
            this.ei = 0.0;
            this.e2 = 0.0;
            this.mode = 0;
            this.n_ed = 0.0;
            this.m_ed = 0.0;
            this.lambda = 0.0;
            this._as = 0.0;
        }
        #endregion

        #region Destructor

        ~ResultNmc()
        {
        }
        #endregion

        #region Getter and Setter for UI Elements
        /// <summary>
        /// Formats loadcase_id with the "D" specifier, which gives plain decimal digits with no
        /// group separators. For example, 12 becomes "12" and -3 becomes "-3".
        /// </summary>
        public string Loadcase
        {
            get
            {
                return loadcase_id.ToString("D");
            }
        }

        /// <summary>
        /// These getters only read the matching fields. Values are written through the public
        /// fields.
        /// </summary>
        public double N_ed
        {
            get { return n_ed; }
        }

        public double M_ed
        {
            get { return m_ed; }
        }

        public double As
        {
            get { return _as; }
        }
        #endregion
        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.ResultNmc"/>.
    /// </summary>
    public class ResultNmcUI : IDisposable
    {
        #region Fields
        public int loadcase_id;
        public string _dcMemberName;
        public double n_ed;
        public double _ei_xy;
        public double _ei_xz;
        public double my_ed;
        public double mz_ed;
        public double _as;
        public double _relCapacity;
        public double _reinforcementDegree;
        public string _designCode;
        public bool _isDesignCodeSupported;
        #endregion

        #region Constructor

        /// <summary>
        /// Both strings start empty rather than null, so DCMemberName and DesignCode return
        /// non-null values on a new record. _relCapacity starts at 1.0 and _isDesignCodeSupported
        /// at true.
        /// </summary>
        public ResultNmcUI()
        {
            this.loadcase_id = 1;
            this._dcMemberName = "";
            this.n_ed = 0.0;
            this._ei_xy = 0.0;
            this._ei_xz = 0.0;
            this.my_ed = 0.0;
            this.mz_ed = 0.0;
            this._as = 0.0;
            this._relCapacity = 1.0;
            this._reinforcementDegree = 0.0;
            this._designCode = "";
            this._isDesignCodeSupported = true;
        }
        #endregion

        #region Destructor

        ~ResultNmcUI()
        {
        }
        #endregion

        #region Getter and Setter for UI Elements

        /// <summary>
        /// Uses the same decimal formatting as ResultNmc.Loadcase. Every property in this region is
        /// read-only, so values are set through the public fields.
        /// </summary>
        public string Loadcase
        {
            get
            {
                return loadcase_id.ToString("D");
            }
        }

        public string DCMemberName
        {
            get { return _dcMemberName; }
        }

        public double N_ed
        {
            get { return n_ed; }
        }

        public double ei_xy
        {
            get { return _ei_xy; }
        }

        public double ei_xz
        {
            get { return _ei_xz; }
        }

        public double MY_ed
        {
            get { return my_ed; }
        }

        public double MZ_ed
        {
            get { return mz_ed; }
        }

        public double As
        {
            get { return _as; }
        }

        public double RelCapacity
        {
            get { return _relCapacity; }
        }

        public double ReinforcementDegree
        {
            get { return _reinforcementDegree; }
        }

        public string DesignCode
        {
            get { return _designCode; }
        }

        public bool IsDesignCodeSupported
        {
            get
            {
                return _isDesignCodeSupported;
            }
        }
        #endregion
        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

using System;
using System.Runtime.ExceptionServices;
using elbenor.desi;

namespace elbenor.desi.wrapper
{
    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.AQBInterface"/>.
    /// </summary>
    public partial class AQBInterface : IDisposable
    {
        #region Fields

        /// <summary>
        /// Only read through IsOpened here; the constructor leaves it false.
        /// </summary>
        private bool _isOpened = false;
        private int _cdb_index = 0;
        private StressStrainState _designState = StressStrainState.Undefined;
        private int _sectionId = 0;
        private int _constructionStage = 0;
        /// <summary>
        /// Ten slots, in cm² as the property states. The same array object is handed out by
        /// ReinforcementArea, so it is shared with callers.
        /// </summary>
        private double[] _reinforcementArea = new double[10];

        unsafe private elbenor.desi.AQBInterface* _pAQBInterface = null;
        #endregion

        #region Constructor / destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public unsafe AQBInterface()
        {
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization after
        /// its own Close.
        /// </summary>
        ~AQBInterface()
        {
            Close();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the flag indicating whether the database is opened.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return (_isOpened);
            }
        }

        /// <summary>
        /// Gets/sets the design state.
        /// </summary>
        public StressStrainState DesignState
        {
            get
            {
                return (_designState);
            }
            set
            {
                _designState = value;
            }
        }

        /// <summary>
        /// Gets/sets the construction stage.
        /// </summary>
        public int ConstructionStage
        {
            get
            {
                return (_constructionStage);
            }
            set
            {
                _constructionStage = value;
            }
        }

        /// <summary>
        /// Gets/sets the reinforcement area. Unit is cm^2.
        /// </summary>
        public double[] ReinforcementArea
        {
            // Returns the live array, so a caller's writes change this object's values without
            // going through the setter.
            get
            {
                return (_reinforcementArea);
            }
            // Accepts any length or null, so code that indexes into the array must not assume ten
            // entries once this has been set.
            set
            {
                _reinforcementArea = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets the pointer to the AQB interface.
        /// </summary>
        /// <returns>Pointer to the AQB interface.</returns>
        unsafe public elbenor.desi.AQBInterface* get_pAQBInterface()
        {
            return (_pAQBInterface);
        }

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            Close();
        }

        /// <summary>
        /// Close runs once for every Dispose call, so Close has to tolerate being called again when
        /// Dispose is repeated.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

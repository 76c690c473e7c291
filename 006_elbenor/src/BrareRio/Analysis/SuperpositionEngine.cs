using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace BrareRio.Analysis
{
    public class SuperpositionEngine: IDisposable
    {
        /// <summary>
        /// Gets/sets the force range.
        /// </summary>
        public ForceRangeEnum ForceRange;

        /// <summary>
        /// Gets/sets the design acceptance criteria combination.
        /// </summary>
        public DesignStateEnum DesignState;

        /// <summary>
        /// Gets/sets the reduction factor for selecting relevant load cases.
        /// </summary>
        public Double FilterFactor;

        /// <summary>
        /// Gets/sets the number of stress/strain evaluation points. 
        /// A value of 0 will switch to an automatic selection (default = 0).
        /// For a list of available values please refer to the BrareRio Online Reference Manual 
        /// which is embedded into the graphic interface (GRAPHI, F1).
        /// </summary>
        public int NumberStressEvaluationPoints;

        #region Fields

        private int m_cdb_index;
        private List<int> m_beam_numbers;
        private List<int> m_design_element_numbers;
        private List<string> m_guids;
        private string m_debug_file;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cdb_index">The cdb index.</param>
        public SuperpositionEngine(
            int cdb_index)
        {
            // All six force components are selected by default.
            ForceRange = ForceRangeEnum.ALL;
            // The combined value is 0x28007: DESI 0x0001, ACCX 0x20002, EARQ 0x0004 and FIRE
            // 0x08000. Because ACCX carries the 0x0002 bit, the default also tests positive for
            // ACCI.
            DesignState = DesignStateEnum.DESI | DesignStateEnum.ACCX | DesignStateEnum.EARQ | DesignStateEnum.FIRE;
            FilterFactor = 0.0;
            // 0 selects the automatic choice described on the field.
            NumberStressEvaluationPoints = 0;
            // The cdb index is fixed here, and there is no setter for it.
            m_cdb_index = cdb_index;
            m_beam_numbers = null;
            m_design_element_numbers = null;
            m_guids = null;
            m_debug_file = null;
        }
        #endregion

        #region Destructor
        ~SuperpositionEngine()
        {
            DeleteUnmanagedObject();
        }
        #endregion

        #region Private members
        private void DeleteUnmanagedObject()
        {
        }
        #endregion

        /// <summary>
        /// Sets the beam numbers that will be considered. If this method is not invoked, 
        /// all beams will be considered.
        /// </summary>
        /// <param name="numbers">The beam numbers.</param>
        public void SetBeamNumbers(
            List<int> numbers)
        {
            // The list is kept by reference, so later changes the caller makes to it are seen.
            // Passing null returns to the same state as never calling this method.
            m_beam_numbers = numbers;
        }

        /// <summary>
        /// Sets the design element numbers that will be considered. If this method is not invoked, 
        /// all beams will be considered.
        /// </summary>
        /// <param name="numbers">The design element numbers.</param>
        public void SetDesignElementNumbers(
            List<int> numbers)
        {
            // Same reference and null rules as SetBeamNumbers.
            m_design_element_numbers = numbers;
        }

        /// <summary>
        /// Sets the structural line guids that will be considered. If this method is not invoked, 
        /// all SLNs will be considered.
        /// </summary>
        /// <param name="guids">The structural line guids.</param>
        public void SetStructuralLineGuids(
             List<string> guids)
        {
            // Same reference and null rules as SetBeamNumbers.
            m_guids = guids;
        }

        /// <summary>
        /// Actives the debug output and specifies the name of the debug file.
        /// </summary>
        /// <param name="debug_file">The file name of the debug output. If this parameter is null 
        /// , no output will be written.</param>
        public void ActivateDebugOutput(
            string debug_file)
        {
            // Stored as given; null is also the constructor default.
            m_debug_file = debug_file;
        }

        /// <summary>
        /// Available design states.
        /// </summary>
        public enum DesignStateEnum
        {
            /// <summary>
            /// Ultimate limit state / fundamental combinations combinations (BrareRio: DESI).
            /// </summary>
            DESI = 0x0001, // fundamental load combinations
            /// <summary>
            /// Ultimate limit state / accidental design situation (BrareRio: ACCI).
            /// </summary>
            ACCI = 0x0002, // accidental, inclusive normal forces
            /// <summary>
            /// Ultimate limit state / seismic design situation (BrareRio: EARQ).
            /// </summary>
            EARQ = 0x0004, // seismic
            /// <summary>
            /// Serviceability Limit State - Frequent Combinations - Permanent (BrareRio: PERM).
            /// </summary>
            PERM = 0x0008, // combination for permanent loads
            /// <summary>
            /// Serviceability Limit State - Characteristic Combination - (BrareRio: RARE).
            /// </summary>
            RARE = 0x0010, // combination for movable loads
            /// <summary>
            /// Serviceability Limit State - Frequent Combinations - Frequently occurring loads (BrareRio: FREQ)
            /// </summary>
            FREQ = 0x0020, // combination for frequently occurring loads
            /// <summary>
            /// Serviceability Limit State - Quasi-permanent Combinations (BrareRio: NONF).
            /// </summary>
            NONF = 0x0040, // quasi-permanent combinatons
            /// <summary>
            /// Ultimate limit state / fundamental combinations combinations (BrareRio: ACCX).
            /// </summary>
            ACCX = 0x20002, // fundamental, excluding normal forces
            /// <summary>
            /// Combine states with |. The enum has no [Flags] attribute, so ToString on a
            /// combination prints the number, e.g. the default prints 163847.
            /// </summary>
            FIRE = 0x08000  // fire situation

        }

        /// <summary>
        /// Specifies which forces will be considered.
        /// </summary>
        public enum ForceRangeEnum
        {
            None = 0x00,
            N = 0x01,
            Vy = 0x02,
            Vz = 0x04,
            Mt = 0x08,
            My = 0x10,
            Mz = 0x20,
            /// <summary>
            /// Summing works only because each member is a distinct single bit, giving ALL = 0x3F
            /// (63). A new member that reuses a bit would carry into the next bit instead of
            /// combining.
            /// </summary>
            ALL = N + Vy + Vz + Mt + My + Mz
        }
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

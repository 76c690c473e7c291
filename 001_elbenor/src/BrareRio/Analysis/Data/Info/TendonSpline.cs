/*
 * Holds the data of a tendon spline, extending StructuralMember with a reference axis id, a
 * prestressing system id, a name, a tendon kind and its definition points, each set to a neutral
 * default on construction.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data.Info
{
    public class TendonSpline : StructuralMember
    {
        #region Attributes
        public int ReferenceAxisId;
        public int PrestressingSystemId;
        public string Name;
        public TendonKind TendonType;
        public List<TendonDefinitionPoints> DefinitionPoints;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes new tendon spline
        /// </summary>
        public TendonSpline() : base()
        {
            ReferenceAxisId = 0;
            PrestressingSystemId = 0;
            Name = string.Empty;
            TendonType = TendonKind.TendonQuad;
            // The point list starts as null rather than empty, so callers must assign a list
            // before they add to it or iterate over it.
            DefinitionPoints = null;
        }
        #endregion
    }
}

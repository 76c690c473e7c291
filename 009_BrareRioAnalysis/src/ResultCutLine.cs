/*
 * Marks and recognises result cut lines by a fixed line style name. GetRvtCurveStyle gets a line
 * category with that name from CategoryHelper, passing colour, weight 5 and "Dash dot", and
 * returns its projection style, or null.
 */
using Autodesk.Revit.DB;

using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    public static class ResultCutLine
    {
        public static string RvtCurveStyleName { get; } = "ELBENOR_ResultCutLine";

        public static GraphicsStyle GetRvtCurveStyle(Document doc)
        {
            var curveCat = CategoryHelper.GetLineCategory(RvtCurveStyleName, new Color(160, 32, 240), 5, "Dash dot", doc);
            return curveCat?.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        /// <summary>
        /// A null curve or line style gives null, which never equals the name, so the result is
        /// false.
        /// </summary>
        public static bool ModelCurveIsResultCutLine(ModelCurve modelcurve) => modelcurve?.LineStyle?.Name == ResultCutLine.RvtCurveStyleName;
    }
}

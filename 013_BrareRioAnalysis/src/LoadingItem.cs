/*
 * Describes one unit of result loading (document, result source, CdbPathResPackGuid string, result
 * type and case id) and orders such items so that PriorityQueue can sort them and find them again.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public class LoadingItem : System.IComparable
    {
        public Document Doc { get; set; }
        public ResultSource ResultSourceType { get; set; }
        public string CdbPathResPackGuid { get; set; }
        public GlobalResultType Type { get; set; }
        public int CaseId { get; set; }

        public LoadingItem(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType caseType, int caseId)
        {
            Doc = doc;
            ResultSourceType = resultSource;
            CdbPathResPackGuid = cdbPathResPackGuid;
            Type = caseType;
            CaseId = caseId;
        }

        /// <summary>
        /// Compares in order by Doc hash code, result source, CdbPathResPackGuid, result type and
        /// then case id. Mesh items skip the case id, so mesh items matching on the other keys
        /// count as the same item in PriorityQueue. A non-LoadingItem argument gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is LoadingItem))
            {
                return -1;
            }

            LoadingItem item = obj as LoadingItem;
            int global = Doc.GetHashCode().CompareTo(item.Doc.GetHashCode());
            if (global != 0)
            {
                return global;
            }
            int src = ResultSourceType.CompareTo(item.ResultSourceType);
            if (src != 0)
            {
                return src;
            }
            int cdb = CdbPathResPackGuid.CompareTo(item.CdbPathResPackGuid);
            if (cdb != 0)
            {
                return cdb;
            }
            int t = Type.CompareTo(item.Type);
            if (t != 0)
            {
                return t;
            }
            if (Type == GlobalResultType.Mesh)
            {
                return 0;
            }
            return CaseId.CompareTo(item.CaseId);
        }
    }
}

namespace BrareRio.DB
{
    public sealed partial class BrarerioDB
    {
        /// <summary>
        /// The database of the project, opened beside the project file on first use and kept per
        /// project until ReleaseInstance; null when it cannot be opened.
        /// </summary>
        public static BrarerioDB Instance(Autodesk.Revit.DB.Document document)
        {
            if (BrarerioDB._active_dbs == null)
                BrarerioDB._active_dbs = new System.Collections.Generic.Dictionary<int, BrarerioDB>();
            int hashCode = document.GetHashCode();
            BrarerioDB db;
            if (BrarerioDB._active_dbs.TryGetValue(hashCode, out db))
                return db;
            try
            {
                db = new BrarerioDB(document);
            }
            catch (System.Exception ex)
            {
                BrareRio.Application.Instance.logError("BrarerioDB: " + ex.Message);
                return null;
            }
            BrarerioDB._active_dbs[hashCode] = db;
            return db;
        }
    }
}

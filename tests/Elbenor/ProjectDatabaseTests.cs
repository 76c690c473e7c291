/*
 * Checks that BrarerioDB.Instance keeps one database per saved document, in a folder named after
 * the project beside the .rvt. ReleaseInstance closes it, and a later Instance opens a new object
 * over the same file that still holds earlier writes. An unsaved document gets null.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DB;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Elbenor
{
    public class ProjectDatabaseTests
    {
        [Fact]
        public void ProjectDatabaseIsOpenedBesideTheProjectAndKeepsWhatIsWritten()
        {
            string folder = Path.Combine(Path.GetTempPath(), "elbenor_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var doc = new Document { PathName = Path.Combine(folder, "House.rvt") };
                BrarerioDB db = BrarerioDB.Instance(doc);
                // Until released, the same document always maps to the same object.
                Assert.Same(db, BrarerioDB.Instance(doc));
                // For House.rvt the work file is the folder plus House/House.sdb.
                Assert.Equal(Path.Combine(folder, "House", "House.sdb"), db.Work.getPath());
                using (var materials = new CdbMaterialInterface(db.Index))
                    materials.createConcrete(3, 25.0);

                // Release closes the work file, so the reopened instance has to read the concrete
                // back from the file.
                BrarerioDB.ReleaseInstance(doc);
                Assert.False(db.Work.isOpen());

                BrarerioDB reopened = BrarerioDB.Instance(doc);
                Assert.NotSame(db, reopened);
                Assert.Equal(25.0, Assert.Single(CdbRecords.ReadRows<MaterialRecord>(reopened.Index, FeaKeys.Material, 3)).fk);
                BrarerioDB.ReleaseInstance(doc);
            }
            finally
            {
                // The recursive delete also removes the House subfolder and its database.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UnsavedProjectHasNoDatabase()
        {
            Assert.Null(BrarerioDB.Instance(new Document()));
        }
    }
}

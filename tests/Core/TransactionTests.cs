/*
 * Checks the transaction handling around commands. A command built on ExternalCommandBase creates
 * one DataStorage element inside its own committed DBUtils.Transaction. The tests expect Execute
 * to keep that element only when subExecute returns Succeeded, to stop with checkLicense's message
 * when unlicensed, and to leave no transaction open. A further test expects TransactionHelper and
 * DBUtils.Transaction to cope with a plain Revit transaction that is already open. Each outcome is
 * judged by counting DataStorage elements in a document from CoreModel.NewDocument.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Core
{
    public class TransactionTests
    {
        /// <summary>A command that adds a storage element and ends with the given result.</summary>
        private class StoringCommand : ExternalCommandBase
        {
            /// <summary>
            /// The theory sets this per case, and Execute is expected to hand it back unchanged as
            /// its own result.
            /// </summary>
            public Result ResultToReturn = Result.Succeeded;
            public bool Licensed = true;

            /// <summary>
            /// When licensed, the message is left as given, so the empty string the tests pass
            /// stays empty. When not licensed, the text set here is expected back through Execute's
            /// ref message.
            /// </summary>
            protected override bool checkLicense(ref string message)
            {
                message = Licensed ? message : "no licence";
                return Licensed;
            }

            protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
            {
                // This commit succeeds whatever ResultToReturn is, yet the theory expects no
                // element for Cancelled or Failed. So whether the element is kept is decided by
                // Execute around subExecute.
                using (var trx = new DBUtils.Transaction(RevitDocument))
                {
                    trx.start("store");
                    DataStorage.Create(RevitDocument);
                    trx.commit();
                }
                return ResultToReturn;
            }
        }

        private static ExternalCommandData commandData(Document doc)
        {
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            return new ExternalCommandData(uiApp);
        }

        /// <summary>
        /// Counts DataStorage elements; the expected 0 and 1 assume that a new document holds none.
        /// </summary>
        private static int storages(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).GetElementCount();

        [Theory]
        [InlineData(Result.Succeeded, 1)]
        [InlineData(Result.Cancelled, 0)]
        [InlineData(Result.Failed, 0)]
        public void CommandChangesAreKeptOnlyWhenItSucceeds(Result result, int kept)
        {
            Document doc = CoreModel.NewDocument();
            string message = "";

            Result actual = new StoringCommand { ResultToReturn = result }.Execute(commandData(doc), ref message, new ElementSet());

            Assert.Equal(result, actual);
            Assert.Equal(kept, storages(doc));
            // No transaction may be left open after Execute, whichever result the command
            // returned.
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void UnlicensedCommandFailsWithoutRunning()
        {
            Document doc = CoreModel.NewDocument();
            string message = "";

            Result actual = new StoringCommand { Licensed = false }.Execute(commandData(doc), ref message, new ElementSet());

            Assert.Equal(Result.Failed, actual);
            Assert.Equal("no licence", message);
            Assert.Equal(0, storages(doc));
        }

        [Fact]
        public void GroupIsSkippedWhileATransactionIsOpenAndTransactionFallsBackToSubTransaction()
        {
            Document doc = CoreModel.NewDocument();
            using (var outer = new Autodesk.Revit.DB.Transaction(doc, "outer"))
            {
                outer.Start();
                // Revit does not let a transaction group start while a transaction is open, and
                // the helper is expected to answer null in that case.
                Assert.Null(TransactionHelper.createAndStartTransactionGroup(doc, "group"));

                using (var inner = new DBUtils.Transaction(doc))
                {
                    // Inside the open outer transaction the wrapper still reports Started, which
                    // the test name puts down to a sub-transaction.
                    Assert.Equal(TransactionStatus.Started, inner.start("inner"));
                    DataStorage.Create(doc);
                    // Rolling back drops the storage element, so the outer commit has nothing to
                    // keep and the count below is 0.
                    Assert.Equal(TransactionStatus.RolledBack, inner.rollBack());
                }
                outer.Commit();
            }

            Assert.Equal(0, storages(doc));
            // With the outer transaction closed a group can start, and assimilating it with
            // nothing inside still reports Committed.
            TransactionGroup group = TransactionHelper.createAndStartTransactionGroup(doc, "group");
            Assert.NotNull(group);
            Assert.Equal(TransactionStatus.Committed, TransactionHelper.assimilateTransactionGroup(group));
        }
    }
}

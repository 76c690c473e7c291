using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.Supplements;
using Xunit;
using Code = BrareRio.Revit.Supplements.FailureHandler.FailureCode;

namespace BrareRio.Tests.UI
{
    public class FailureTests
    {
        private static List<ElementId> Ids(params int[] ids) => ids.Select(i => new ElementId(i)).ToList();

        [Fact]
        public void CollectedFailuresArePostedToTheDocumentWithTheirSeverity()
        {
            // FailureHandler keeps static state, so earlier tests' stacked and current messages
            // are cleared first.
            FailureHandler.ClearStackedMessages();
            FailureHandler.ClearMessages();
            // The failure definitions are registered before anything is posted.
            FailureHandler.CreateAndRegisterFailureDefinitions();
            var doc = new Document();

            FailureHandler.AddMessage(Code.MeshingError, Ids(5, 8));
            FailureHandler.AddMessage(Code.GeometryLineOverlap, new ElementId(9), "overlap");
            // A null element is accepted and gives a message with no failing elements.
            FailureHandler.AddMessage(Code.Information, (ElementId)null);
            FailureHandler.PostMessages(doc);

            // One posted failure per AddMessage call, in the order added.
            Assert.Equal(3, doc.PostedFailures.Count);
            Assert.Equal(FailureSeverity.Error, doc.PostedFailures[0].GetSeverity());
            Assert.Equal(new[] { 5, 8 }, doc.PostedFailures[0].GetFailingElements().Select(e => e.IntegerValue));
            Assert.Equal(FailureSeverity.Warning, doc.PostedFailures[1].GetSeverity());
            // The posted description is the code's own message text.
            Assert.Equal(FailureHandler.FailureMessage(Code.GeometryLineOverlap), doc.PostedFailures[1].GetDescriptionText());
            Assert.Empty(doc.PostedFailures[2].GetFailingElements());
            Assert.False(doc.IsModifiable);

            // One pair per element; the element-less message adds none.
            Assert.Equal(new[] { 5, 8, 9 }, FailureHandler.GetFailures().Select(f => f.element));
            FailureHandler.ClearMessages();
        }

        [Fact]
        public void PushedMessagesComeBackOnPopAndRemoveMatchesTheFirstElement()
        {
            FailureHandler.ClearStackedMessages();
            FailureHandler.ClearMessages();
            FailureHandler.AddMessage(Code.Warning, Ids(1));
            // Pushing sets the current messages aside, so the count below sees only the error.
            FailureHandler.PushMessages();
            FailureHandler.AddMessage(Code.Error, Ids(2));
            Assert.Equal(1, FailureHandler.CountMessages());
            FailureHandler.PopMessages();
            // Popping brings back the pushed messages, and the error added after the push is gone.
            Assert.Equal(new[] { 1 }, FailureHandler.GetFailures().Select(f => f.element));

            FailureHandler.AddMessage(Code.Warning, Ids(3, 1));
            // Only a message whose first element is 1 matches. The pushed one goes; the one
            // listing 3 first stays.
            FailureHandler.RemoveMessage(Code.Warning, new ElementId(1));
            Assert.Equal(new[] { 3, 1 }, FailureHandler.GetFailures().Select(f => f.element));
            // A null element matches every message of the code.
            FailureHandler.RemoveMessage(Code.Warning, null);
            Assert.Equal(0, FailureHandler.CountMessages());
        }

        [Theory]
        [InlineData(null, 0, 10751, "", Code.Unknown)]
        [InlineData("SOFIMSHC", 0, 10751, "", Code.GeneralGroupBoundExceeded)]
        [InlineData("SOFIMSHC", 0, 60012, "Check F-Y failed", Code.KinematicInstabilityDetectedFY)]
        [InlineData("SOFIMSHC", 0, 60099, "", Code.Unknown)]
        [InlineData("SOFIMSHC", 1, 20251, "", Code.PropertySectionNotDefined)]
        [InlineData("SOFIMSHC", 0, 20350, "", Code.GeometryError)]
        [InlineData("sofimshc", 1, 20350, "", Code.GeometryWarning)]
        [InlineData("SOFILOAD", 0, 20001, "", Code.LoadApplicationError)]
        [InlineData("OTHER", 0, 20001, "", Code.Unknown)]
        public void CdbMessagesMapOntoFailureCodes(string program, int level, int number, string text, Code expected)
        {
            // The program name is read without regard to case, and a null or unknown program gives
            // Unknown. The level decides between error and warning for the same number.
            Assert.Equal(expected, FailureHandler.MapCdbMessage(program, level, number, text));
        }

        [Fact]
        public void ReportRowShowsTwoIdsAndItsSeverityAndEqualRowsIgnoreIdOrder()
        {
            var row = new FailureItem { FailureCode = Code.PropertyGroupOutOfBounds };
            row.ElementIds.AddRange(Ids(5, 8, 9));
            // Beyond two ids, the row shows the first two and "...".
            Assert.Equal("5, 8, ...", row.ElementId);
            Assert.Equal(Code.Error, row.FailureLevel);
            // With no ids, the row shows 20 spaces and "!".
            Assert.Equal(new string(' ', 20) + "!", new FailureItem().ElementId);

            var comparer = new FailureItemEqualityComparer();
            var same = new FailureItem { FailureCode = Code.PropertyGroupOutOfBounds };
            same.ElementIds.AddRange(Ids(9, 5, 8));
            // The comparer ignores id order, and equal rows hash alike. A different code makes
            // them unequal.
            Assert.True(comparer.Equals(row, same));
            Assert.Equal(comparer.GetHashCode(row), comparer.GetHashCode(same));
            same.FailureCode = Code.PropertyError;
            Assert.False(comparer.Equals(row, same));
        }
    }
}

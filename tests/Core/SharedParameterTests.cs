/*
 * Checks that the project parameter factory binds the shared PrimaryGroup string parameter to the
 * categories it covers, only once even when asked twice. A binding attempt made outside a
 * transaction must leave no parameter behind.
 */
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Core
{
    public class SharedParameterTests
    {
        [Fact]
        public void FactoryBindsTheSharedParameterToTheCategoriesElementsOnce()
        {
            Document doc = CoreModel.NewDocument();
            Element wall = CoreModel.AddElement(doc, BuiltInCategory.OST_Walls);
            Element level = CoreModel.AddElement(doc, BuiltInCategory.OST_Levels);
            var spGroup = new SharedParameter(doc, SharedParameter.Parameter.PrimaryGroup);

            using (var trx = new Transaction(doc, "parameters"))
            {
                trx.Start();
                ProjectParameterFactory.CreatePrimaryGroupParameter(doc);
                // The repeated call must not add a second binding, since the Size check below
                // expects exactly one.
                ProjectParameterFactory.CreatePrimaryGroupParameter(doc);
                trx.Commit();
            }

            Assert.True(spGroup.exists());
            Assert.Equal(1, doc.ParameterBindings.Size);
            Parameter parameter = spGroup.getElementParameter(wall);
            Assert.NotNull(parameter);
            Assert.Equal("PrimaryGroup", parameter.Definition.Name);
            Assert.Equal(StorageType.String, parameter.StorageType);
            // A level falls outside the bound categories, so it has no such parameter.
            Assert.Null(spGroup.getElementParameter(level));
        }

        [Fact]
        public void BindingOutsideATransactionFailsAndLeavesNoParameter()
        {
            Document doc = CoreModel.NewDocument();
            CoreModel.AddElement(doc, BuiltInCategory.OST_AreaLoads);

            // Called with no transaction started. The call returns without an exception, and no
            // parameter exists afterwards.
            ProjectParameterFactory.CreateLARParameter(doc);

            Assert.False(new SharedParameter(doc, SharedParameter.Parameter.LoadDistributionArea).exists());
        }
    }
}

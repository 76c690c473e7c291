/*
 * Runs the results exporter behind the Dynamo ResultsToExcel node on a CDB that holds a linear
 * load case, a combination, the name of action G, one beam and one force row for it. It then opens
 * the workbook with the Open XML SDK to check the load case sheet and the beam forces sheet.
 * RowText and RowCount each find a sheet by name and reach its worksheet through the sheet's
 * relationship id.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Analysis.Export;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    public class ExportNodeTests
    {
        /// <summary>
        /// Returns the text of each cell written in the row with the given 1-based RowIndex. A
        /// shared-string cell holds an index into the shared string table, so a CellValue of "0"
        /// reads as the first table entry; other cells give their value text. Cells absent from the
        /// XML are not returned, and Single throws unless the sheet and the row each occur exactly
        /// once.
        /// </summary>
        private static string[] RowText(SpreadsheetDocument book, string sheetName, int rowIndex)
        {
            WorkbookPart wb = book.WorkbookPart;
            Sheet sheet = wb.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == sheetName);
            SharedStringTable strings = wb.SharedStringTablePart.SharedStringTable;
            Row row = ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.Descendants<Row>().Single(r => r.RowIndex == (uint)rowIndex);
            return row.Elements<Cell>().Select(c => c.DataType != null && c.DataType.Value == CellValues.SharedString
                ? strings.ElementAt(int.Parse(c.CellValue.Text)).InnerText : c.CellValue.Text).ToArray();
        }

        /// <summary>
        /// Counts every row element in the sheet, header included, so a count of 2 means a header
        /// and one data row.
        /// </summary>
        private static int RowCount(SpreadsheetDocument book, string sheetName)
        {
            WorkbookPart wb = book.WorkbookPart;
            Sheet sheet = wb.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == sheetName);
            return ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.Descendants<Row>().Count();
        }

        /// <summary>The work of Export.ResultsToExcel behind its licence check: the same exporter, set as the node sets it.</summary>
        [Fact]
        public void ResultsToExcelWritesTheLoadCasesAndBeamForcesOfTheCdb()
        {
            using (var cdb = new DynamoCdb(index =>
            {
                // Load case 1 is a plain load case with a dead-load factor of 1.0 and action G.
                DynamoCdb.Rows(index, FeaKeys.LoadCase, 1, new LoadCaseRecord { id = 1, factorDeadLoad = 1.0, Title = "Dead load", Action = "G" });
                // a combination: not linear, so the node's default filter leaves it out
                var combination = new LoadCaseRecord { id = 2, partCount = 1, Title = "ULS" };
                // partIds and partFactors are fixed-size buffers, which need an unsafe context.
                unsafe { combination.partIds[0] = 1; combination.partFactors[0] = 1.35; }
                DynamoCdb.Rows(index, FeaKeys.LoadCase, 2, combination);
                // The action's name is stored as UTF-8 bytes under the key CdbActionHelper derives
                // from "G"; it becomes the fourth cell of the load case row.
                CdbRecords.PutAll(index, BrareRio.DB.CdbActionHelper.ActionKwh, BrareRio.DB.CdbActionHelper.createKwlFromName("G"),
                    new[] { System.Text.Encoding.UTF8.GetBytes("Permanent") });
                // The beam's guid matches no element in the new document, and its id 5 links it to
                // the force row below through structural_id.
                DynamoCdb.Rows(index, FeaKeys.StructuralMember, 5, new StructuralMemberRecord { id = 5, type = StructuralMemberRecord.Beam, Guid = "beam-5", Title = "B5" });
                DynamoCdb.Rows(index, FeaKeys.MemberForces, 1,
                    new MemberForceRecord { kind = 1, structural_id = 5, xi = 0.0, n = -12.5, my = 3.0, Guid = "beam-5" });
            }))
            {
                Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
                string xlsx = Path.Combine(Path.GetDirectoryName(cdb.Path), "results.xlsx");
                // Only beam end forces are exported, and the linear filter drops the combination,
                // leaving one load case row.
                var data = new ExportToExcelDlgData
                {
                    AnalysisName = "model",
                    ExportColumnEndForces = false,
                    ExportBeamEndForces = true,
                    ExportWallForces = false,
                    ExportSupportForces = false,
                    FilterAllLoadCases = false,
                    FilterLinearLoadCases = true,
                    PathExcelFile = xlsx,
                };

                var exporter = new ExcelResultsExporter(doc, data);
                // ReadResults runs first on the CDB path and WriteResults after it; each answers
                // with a success flag and an empty message.
                Assert.Equal((true, string.Empty), exporter.ReadResults(cdb.Path));
                Assert.Equal((true, string.Empty), exporter.WriteResults());

                using (SpreadsheetDocument book = SpreadsheetDocument.Open(xlsx, false))
                {
                    // id, name, action and the action's name; the combination has no row
                    Assert.Equal(new[] { "1", "Dead load", "G", "Permanent" }, RowText(book, data.WorksheetLoadCaseProperties, 2));
                    Assert.Equal(2, RowCount(book, data.WorksheetLoadCaseProperties));
                    // Revit id (none in the model), BrareRio id, load case, xi, N, My
                    Assert.Equal(new[] { "5", "1", "0", "-12.5", "3" }, RowText(book, data.WorksheetBeamForces, 2).Take(5));
                }
            }
        }
    }
}

/*
 * Collects named lists of objects and writes each list to its own worksheet of an .xlsx file
 * through SpreadsheetLight, converting numbers into the Revit document's display units. Callers
 * add tables with AddTable and then call Export, which opens or creates the workbook and calls
 * WriteCells for each table. WriteCells builds columns from the public properties of the first
 * item's type, writes a header row with unit labels, and puts one row per item below it.
 * ExtendEvidence is a separate static step: it installs machine-zone evidence on the current
 * application domain and then requests a domain-scoped isolated store.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Reflection;
using System.IO.IsolatedStorage;

using Autodesk.Revit.DB;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using SpreadsheetLight;

namespace BrareRio.Analysis
{

    public class XlsxExporter
    {
        private Document _doc;
        /// <summary>
        /// Keyed by worksheet name; because Dictionary.Add is used, a second AddTable with the same
        /// name throws ArgumentException.
        /// </summary>
        private Dictionary<string, object> _tables = new Dictionary<string, object>();
        public XlsxExporter(Document doc)
        {
            // The document is required because WriteCells reads its unit settings.
            if (doc == null) throw new ArgumentNullException();
            _doc = doc;
        }

        public static void ExtendEvidence()
        {
            // Set up a security collection and a specific Zone.
            // ref: https://learn.microsoft.com/en-us/troubleshoot/developer/visualstudio/msvb/frameworkisolatedstorage

            Evidence evidence = new Evidence();
            Zone zone = new Zone(System.Security.SecurityZone.MyComputer);
            evidence.AddHost(zone);

            AppDomain appDomain = System.Threading.Thread.GetDomain();

            // Get the SecurityIdentity field from the AppDomain class.                 
            FieldInfo fieldInfo = appDomain.GetType().GetField("_SecurityIdentity",
                                                BindingFlags.NonPublic | BindingFlags.Instance);

            // Set the SecurityIdentity field of the AppDomain to the evidence
            // that you created earlier.                            
            fieldInfo?.SetValue(appDomain, evidence);

            // The evidence is installed first so that this domain-scoped store request sees it,
            // and the returned store is discarded. If the private field does not exist, fieldInfo
            // is null and no evidence is set.
            IsolatedStorageFile.GetUserStoreForDomain();

        }



        public void AddTable(IEnumerable<object> list, string table_name)
        {
            _tables.Add(table_name, list);
        }

        public bool Export(string pathname)
        {
            try
            {
                if (_tables?.Count < 1) return false;

                SLDocument sl = null;
                bool append_mode = false;
                // The extension is forced to xlsx, so "report.csv" becomes "report.xlsx".
                pathname = Path.ChangeExtension(pathname, "xlsx");
                // An existing file is opened, and matching sheets are written over starting from
                // row 1; sheets not named by any table are kept as they are.
                if (File.Exists(pathname))
                {
                    sl = new SLDocument(pathname);
                    append_mode = true;
                }
                else
                {
                    sl = new SLDocument();
                }

                foreach (var tb in _tables)
                {
                    // Cell writes go to whichever sheet is current after this step: the existing
                    // sheet of that name or the one just added.
                    if (!sl.SelectWorksheet(tb.Key))
                    {
                        sl.AddWorksheet(tb.Key);
                    }

                    if (tb.Value is IEnumerable<object>)
                    {
                        WriteCells(sl, tb.Value as IEnumerable<object>);
                    }

                }



                // An opened file is saved back to its own path, while a new workbook needs SaveAs
                // with the target name.
                if (append_mode)
                {
                    sl.Save();
                }
                else
                {
                    sl.SaveAs(pathname);
                }



                return true;

            }
            catch (Exception ex)
            {
                // Failures from opening, writing or saving become a warning and a false return
                // instead of an exception.
                MessageBox.warning(
                     String.Format(LocalResources.Instance.GetString("EXCEL_EXPORT_FAILED_WITH_MSG"), ex.Message));
                return false;
            }

        }

        private bool WriteCells(SLDocument sl, IEnumerable<object> list)
        {
            // An empty table writes nothing, so its sheet stays blank.
            if (list.Count() < 1) return false;

            // The column layout comes from the first item's runtime type and is applied to every
            // item.
            Type type = list.First().GetType();
            var props = type.GetProperties();

            string[] captions = new string[props.Length];
            ForgeTypeId[] unitTypes = new ForgeTypeId[props.Length];

            for (int i = 0; i < props.Length; i++)
            {
                var att = props[i].GetCustomAttribute<UniversalDataColumnInfo>();
                if (att != null)
                {
                    captions[i] = att.Caption;
                    unitTypes[i] = att.UnitType;
                }
                else
                {
                    captions[i] = props[i].Name;
                    // Without the attribute, the property name becomes the caption and the value
                    // is treated as a plain number.
                    unitTypes[i] = SpecTypeId.Number;
                }
            }


            Units units = _doc.GetUnits();

            // determine the unit type of each columns based on the document unit settings
            ForgeTypeId[] docUnitTypeId = new ForgeTypeId[props.Length];
            string[] docUnitLabel = new string[props.Length];
            for (int i = 0; i < props.Length; i++)
            {
                if (!unitTypes[i].Empty())
                {
                    var formatOption = units.GetFormatOptions(unitTypes[i]);
                    // This is the document's display unit for the spec; doubles in this column are
                    // later converted into it.
                    docUnitTypeId[i] = formatOption.GetUnitTypeId();
                    docUnitLabel[i] = DocumentUnitHelper.GetUnitLabelFor(units, unitTypes[i]);
                }
                else
                {
                    // An empty spec gets Custom, which is not a unit, so doubles in that column
                    // are written unconverted.
                    docUnitTypeId[i] = UnitTypeId.Custom;
                    docUnitLabel[i] = String.Empty;
                }

            }

            var numberStyle = sl.CreateStyle();
            {
                for (int i = 0; i < props.Length; i++)
                {
                    string caption = captions[i];
                    if (!String.IsNullOrWhiteSpace(docUnitLabel[i]))
                    {
                        // For example, the caption "Force" with the unit label "kN" becomes "Force
                        // [kN]".
                        caption += " [" + docUnitLabel[i] + "]";
                    }

                    sl.SetCellValue(1, i + 1, caption);
                    // Every column gets the same style, with thousands separators and three
                    // decimals.
                    numberStyle.FormatCode = "#,##0.000";
                    sl.SetColumnStyle(i + 1, numberStyle);
                    // Width is at least 10 and grows with the caption, so a 25-character caption
                    // gives a width of 25.
                    sl.SetColumnWidth(i + 1, Math.Max(10, caption.Length));


                }
            }



            // Row 1 holds the header, so the first item lands on row 2.
            int startRow = 1;
            foreach (var item in list)
            {
                startRow++;

                for (int i = 0; i < props.Length; i++)
                {
                    var val = props[i].GetValue(item);
                    // Nulls, and values that are not double, bool or string, leave the cell empty.
                    if (val != null)
                    {
                        if (val is double)
                        {
                            // A double is converted from Revit internal units to the column's
                            // display unit, for example from feet to metres when the document
                            // shows lengths in metres.
                            if (UnitUtils.IsUnit(docUnitTypeId[i]))
                            {
                                double converted_value = UnitUtils.ConvertFromInternalUnits((double)val, docUnitTypeId[i]);
                                sl.SetCellValue(startRow, i + 1, converted_value);
                            }
                            else
                            {
                                sl.SetCellValue(startRow, i + 1, (double)val);
                            }
                        }
                        else if (val is bool)
                        {
                            sl.SetCellValue(startRow, i + 1, (bool)val);
                        }
                        else if (val is string)
                        {
                            sl.SetCellValue(startRow, i + 1, (string)val);
                        }
                    }
                }

            }


            return true;
        }

    }



}

/*
 * Prepares and shows the cross-section mapping dialog, then stores what the user chose. It
 * initializes the database, collects structural elements, and builds exportables from them and
 * design-element exportables from those. Material and section mapping then run inside one
 * transaction group, which is kept only if either step changed something. Mapping failures become
 * a warning and a faulty-section table, and the stored mapping dictionary supplies start and end
 * section numbers for one dialog row per unique section key. After the dialog is accepted and not
 * locked, a second transaction group either resets the mapping and deletes system-defined sections
 * from the database, or writes the edited numbers back.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.Revit.Supplements;
using BrareRio.Threading;
using BrareRio.Analysis.Data;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Manual mode lets the command open its own transaction groups below instead of having Revit
    /// wrap it in one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SectionMappingCmd : AnalysisCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            try
            {
                // Messages from an earlier run are cleared first, so the failure count checked
                // after the mapping reflects only this run.
                FailureHandler.ClearMessages();
                global::Autodesk.Revit.UI.UIApplication uiapp = cmdData.Application;
                Document doc = uiapp.ActiveUIDocument.Document;

                var vm = new SectionMappingDialogData();

                var init = new BrareRio.Analysis.ExportInitializer(doc);
                // If the database cannot be initialized, the command ends as Failed before any
                // element is collected or the model is touched.
                if (init.InitDatabase() == false) return Autodesk.Revit.UI.Result.Failed;

                var collector = new MainSystemElementCollector(RevitDocument, true, false);
                ICollection<ElementIdentifier> elemIdents = collector.collectElements();

                var factory = new StructuralExportablesFactory(RevitDocument);
                ICollection<IExportable> exportables = factory.createExportables(elemIdents);

                var designelementfactory = new DesignElementExportablesFactory(RevitDocument);
                // Design-element exportables are derived from the structural exportables, so they
                // can only be created after them.
                var designelements = designelementfactory.CreateExportables(exportables);

                using (var transGroup = new TransactionGroup(RevitDocument))
                {
                    _ = transGroup.Start("Material & Section mapping");
                    // Both mappings run even when the first returns false; material mapping sees
                    // only the structural exportables, while section mapping also sees the design
                    // elements.
                    bool b1 = init.InitMaterialMappings(exportables);
                    bool b2 = init.InitSectionMappings(exportables.Concat(designelements));
                    // The group is committed only if at least one mapping reports a change;
                    // otherwise the rollback leaves the model as it was.
                    if (b1 || b2)
                    {
                        var status = transGroup.Commit();
                        if (status != TransactionStatus.Committed)
                        {
                            // A commit that does not reach Committed marks the dialog data as
                            // locked, which later prevents the dialog's edits from being saved.
                            vm.IsLocked = true;
                        }
                    }
                    else
                    {
                        _ = transGroup.RollBack();
                    }
                }  

                    // a section is faulty, if it could not be created on Revit-side.
                    // Therefore, we have to map the BrareRio section index which is used in the cdb to the Revit element defining the section.
                    // This is done during #InitSectionMappings based on the SectionKey attribute. However, Handling of design element which are 
                    // processed later in the code is not handled. We have to add it post processing here.
                    if(FailureHandler.CountMessages() > 0)
                    {
                        // ToDictionary throws if two failures share the same element, so each
                        // element is expected at most once here.
                        vm.FaultySections = FailureHandler.GetFailures().ToDictionary(i => i.element, j => j.message);
                        var msg = new System.Text.StringBuilder(LocalResources.Instance.GetString("STR_WARNING_ERRORS_IN_MAPPING")).Append(":");
                        msg.AppendLine().AppendLine();
                        FailureHandler.GetFailureCodeMessages().ForEach(m => msg.AppendLine(m));
                        MessageBox.warning(msg.ToString());
                    }

                // The active database is checked and updated first; if that fails or there is no
                // work database, db is null and the exception below aborts the command.
                var db = CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false) ? BrarerioDB.Instance(doc)?.Work : null;
                if (db == null) throw new System.ArgumentNullException();
                vm.Cdb = db;

                // Only the first stored dictionary is used; the assert expects one to exist
                // because the steps below index into it.
                var mappings = DBUtils.StorableDataHelper<MappedBrarerioSectionDictionary>.Read(RevitDocument)?.FirstOrDefault();
                Debug.rvt_assert(mappings != null);

                // logging
                if(RevitDocument.IsWorkshared == true)
                {
                    // In a workshared model, the owner and last editor of the element holding the
                    // mapping table are written to the log.
                    var elem_id = new ElementId(mappings.ElementId);
                    var info = WorksharingUtils.GetWorksharingTooltipInfo( RevitDocument, elem_id);
                    Application.Instance.logMessage(
                        $"Checkout status of cross section mapping table:\r\n\t\tOwner: {info.Owner}\r\n\t\tLastChangedBy: {info.LastChangedBy}");
                }

                // Builds one row per unique section key: lines without start geometry, keys absent
                // from the stored mapping and keys already listed are skipped, so the first line
                // with a given key supplies its row.
                foreach (Exportables.StructuralLine line in exportables.Where(exp => exp is Exportables.StructuralLine))
                {
                    if (line.SectionGeometryAtStart == null) continue;

                    var key = line.GetUniqueSectionKey();
                    if (!mappings.ContainsKey(key)) continue;
                    if (vm.Sections.Any(it => it.SectionKey == key)) continue;

                    SectionMappingItem section = new SectionMappingItem()
                    {
                        SectionKey = key,
                        RevitSectionId = line.FamilyInstance.Id,
                        BrarerioSectionNumberStart = mappings[key].BrarerioSectionNumberStart,
                        BrarerioSectionNumberEnd = mappings[key].BrarerioSectionNumberEnd
                    };
                    // Material id, symbol name, a 100 by 100 preview and the document title are
                    // set only when the line has them; otherwise the item keeps its defaults.
                    if (line.Material != null) section.RevitMaterialId = line.Material.Id;
                    if (line.FamilyInstance.Symbol != null)
                    {
                        section.RevitSectionName = line.FamilyInstance.Symbol.Name;
                        section.RevitSectionBitmap = line.FamilyInstance.Symbol.GetPreviewImage(
                            new System.Drawing.Size(100, 100));
                        section.RevitDocumentName = line.FamilyInstance.Symbol.Document.Title;
                    }
                    vm.Sections.Add(section);
                }

                // Design-element rows have no Revit section id, material id or preview; they go
                // into the same Sections list and skip keys already taken by structural lines.
                foreach (Exportables.DesignElementExportable exportable in designelements)
                {
                    var key = exportable.GetUniqueSectionKey();
                    if (string.IsNullOrEmpty(key)) continue;
                    if (!mappings.ContainsKey(key)) continue;
                    if (vm.Sections.Any(it => it.SectionKey == key)) continue;

                    SectionMappingItem section = new SectionMappingItem()
                    {
                        SectionKey = key,
                        RevitSectionId = null,
                        RevitMaterialId = null,
                        RevitSectionName = exportable.GetRevitElementName(),
                        RevitSectionBitmap = null,
                        RevitDocumentName = exportable.Element?.Document?.Title,
                        BrarerioSectionNumberStart =    mappings[key].BrarerioSectionNumberStart,
                        BrarerioSectionNumberEnd =      mappings[key].BrarerioSectionNumberEnd
                    };
                    vm.Sections.Add(section);
                }

                DocumentUnitHelper.DockDocument( doc );
                var dlg = new BrareRio.Analysis.CrossSectionMappingDlg(vm);
                RevitProcess.instance().setMainWindowAsOwner(dlg);
                WPF.WindowPlacingManager.Instance.Manage(dlg);
                // Edits are saved only when the dialog returns true and the first transaction
                // group did not leave the data locked.
                if (dlg.ShowDialog() == true && vm.IsLocked == false)
                {
                    using (var transGroup = new TransactionGroup(RevitDocument))
                    {
                        var status = transGroup.Start("Configure Mapping of sections");
                        // If the group cannot start, the command returns Failed without changing
                        // the mapping.
                        if (status != TransactionStatus.Started) return Autodesk.Revit.UI.Result.Failed;

                        bool b = false;
                        bool b2 = false;

                        if (vm.ResetMapping == true)
                        {
                            // A reset deletes the sections defined by "FEAX" from the database,
                            // deletes the stored dictionary, clears the in-memory copy, logs both
                            // counts and flushes the database; b takes the result of the delete.
                            var n_sect = CrossSectionHelper.DeleteSectionsDefinedBySystem( db.Index, "FEAX", null);
                            b = DBUtils.StorableDataHelper<MappedBrarerioSectionDictionary>.Delete(RevitDocument, mappings);
                            var n_rel = mappings.Count;
                            mappings.Clear();
                            Application.Instance.logMessage("ResetSectionMapping: deleted " + n_rel + " relations from mapping table and " + n_sect + " sections from cdb");
                            db.flush();
                        }


                        // This branch runs when no reset was requested or when b2 is set.
                        if (vm.ResetMapping == false || b2 == true)
                        {
                            foreach (var section in vm.Sections)
                            {
                                if (vm.ResetMapping == false)
                                {
                                    // Each row's numbers are clamped at zero before storing, so a
                                    // start number of -3 is stored as 0.
                                    mappings.AddMapping(section.SectionKey, new BrarerioSectionReference()
                                    {
                                        BrarerioSectionNumberStart = global::System.Math.Max(0,section.BrarerioSectionNumberStart),
                                        BrarerioSectionNumberEnd = global::System.Math.Max(0,section.BrarerioSectionNumberEnd)
                                    });
                                }
                            }

                            foreach (var section in vm.DesignElementSections)
                            {
                                if (vm.ResetMapping == false)
                                {
                                    mappings.AddMapping(section.SectionKey, new BrarerioSectionReference()
                                    {
                                        BrarerioSectionNumberStart = global::System.Math.Max(0, section.BrarerioSectionNumberStart),
                                        BrarerioSectionNumberEnd = global::System.Math.Max(0, section.BrarerioSectionNumberEnd)
                                    });
                                }
                            }

                            // The assert expects the design-element list to stay empty, since
                            // design-element rows were placed in Sections above.
                            Debug.rvt_assert(vm.DesignElementSections.Count == 0);

                            // The result of WriteConditionally decides below whether this group is
                            // committed.
                            b = DBUtils.StorableDataHelper<MappedBrarerioSectionDictionary>.WriteConditionally(RevitDocument, mappings);
                        }

                        // The group is committed only when the delete or the write reported
                        // success; otherwise every change made in this group is rolled back.
                        if (b)
                            _ = transGroup.Commit();
                        else
                            _ = transGroup.RollBack();
                    }
                }
                // A cancelled dialog or a locked state also ends as Succeeded, with nothing saved.
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (System.Exception e)
            {
                // Exceptions are rethrown unchanged, so the original stack trace is kept.
                throw;
            }
        }
    }
}

/*
 * Holds two Revit analysis commands and a shared error-message delegate. One command obtains the
 * initialized building manager for the active document and fails only when none is returned. The
 * other takes that manager's building graph and keeps the column and wall nodes with their acting
 * and supporting relations to other columns and walls. It turns element ids into Revit unique ids
 * and serializes the result as JSON to a file beside the document's main system file.
 */
using BrareRio.Analysis.Data;
using BrareRio.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.Script.Serialization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataTable = System.Data.DataTable;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class InitializeBuildingManager : AnalysisCommand
    {

        /// <summary>
        /// Shows the text in a modal info box titled with the localized building-manager string,
        /// owned by the Revit main window and placed by the window placing manager; it returns true
        /// once the box is closed.
        /// </summary>
        public static RvtUIBulletin errorMsg = s =>
        {
            BrareRio.WPF.InfoBox msgBox = new BrareRio.WPF.InfoBox(LocalResources.Instance.GetString("FEAX_STR_BUILDING_MANAGER"), s);
            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(msgBox);
            BrareRio.WPF.WindowPlacingManager.Instance.Manage(msgBox);
            msgBox.ShowDialog();
            return true;
        };

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            // Success here depends only on getting a non-null manager; nothing else from it is
            // used.
            BuildingManager bm = BuildingManager.GetInitializedInstance(RevitDocument);
            if (bm == null)
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportBuildingGraphInformation : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            BuildingManager bm = BuildingManager.GetInitializedInstance(RevitDocument);
            BuildingGraph bg = bm?.BuildingGraph;
            // Null-conditional access turns a missing manager or graph into a count of 0, so those
            // cases and an empty graph all end in the same warning and failure.
            if ((bg?.CountNodes ?? 0) < 1)
            {
                BrareRio.Analysis.MessageBox.warning("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Result.Failed;
            }

            var exp_graph = new Data.BuildingGraph
            {
                Members = new List<BuildingGraphMember>()
            };

            // Nodes of other member types are skipped entirely, so they appear neither as members
            // nor as relation targets in the export.
            bg.ForEachNode(nd => {
                if (nd.MemberType == BuildingGraph.Node.MemberTypeEnum.Column
                    || nd.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
                {
                    var revitMemb = RevitDocument.GetElement(nd.Member);

                    var expMemb = new BuildingGraphMember
                    {
                        Guid = revitMemb.UniqueId.ToString(),
                        Type = nd.MemberType,
                        ActingMembers = new List<BuildingGraphMemberRelation>(),
                        SupportingMembers = new List<BuildingGraphMemberRelation>()
                    };

                    foreach (BuildingGraph.Relation rel in nd.Relations)
                    {
                        if (rel.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Column
                            || rel.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
                        {
                            // Relation types other than these two are dropped; a column or wall
                            // target goes into the acting or the supporting list according to the
                            // relation type.
                            if(rel.Type == BuildingGraph.Relation.TypeEnum.ToActingElement)
                            {
                                var expRel = new BuildingGraphMemberRelation
                                {
                                    Guid = RevitDocument.GetElement(rel.Target.Member).UniqueId.ToString()
                                };
                                expMemb.ActingMembers.Add(expRel);
                            }
                            else if(rel.Type == BuildingGraph.Relation.TypeEnum.ToSupportingElement)
                            {
                                var expRel = new BuildingGraphMemberRelation
                                {
                                    Guid = RevitDocument.GetElement(rel.Target.Member).UniqueId.ToString()
                                };
                                expMemb.SupportingMembers.Add(expRel);
                            }
                        }
                    }

                    exp_graph.Members.Add(expMemb);
                }
            });

            var sysPath = Application.Instance.MainSystemPathName(RevitDocument);
            // ChangeExtension replaces the last extension, so "model.cdb" becomes
            // "model.building_graph.json" next to the system file.
            var fileName = Path.ChangeExtension(sysPath, "building_graph.json");

            // A StreamWriter given only a path creates the file or overwrites an existing one, so
            // each export replaces the previous file.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var exp_str = serializer.Serialize(exp_graph);
                writer.Write(exp_str);
            }

            MessageBox.notification.Invoke("BrareRio", "Successfully written BuildingGraph information to file:\n" + fileName);

            return Result.Succeeded;
        }
    }
}

/*
 * Collects analysis failures in a static in-memory list and delivers them in one of three ways: as
 * Revit failure messages, in a review dialog, or as plain text pairs. Each code pairs a severity
 * bit with a detail value and maps to a localized text; the same table also drives registration of
 * one Revit failure definition per code. Solver database errors arrive through AddCdbMessages,
 * which turns each numeric error into a code and resolves its element GUIDs to Revit ids.
 * CreateAndRegisterFailureDefinitions must run before PostMessages, because a code with no
 * registered definition is skipped when posting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using BrareRio.WPF;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Threading;
using BrareRio.ElementStructure.ElbenorMshc;
using BrareRio.Gui.TreatFailures;

namespace BrareRio.Analysis
{
	/// <summary>
	/// All state is static and lives for the process, so messages from one run remain until
	/// ClearMessages, PopMessages or a fresh list replaces them.
	/// </summary>
	public static class FailureHandler
	{
		#region Failures definitions

		// Failure codes are combined from attribute and severity.
		[Flags]
		public enum FailureCode
		{
			Unknown = 0x0,
			/// <summary>
			/// The severity flags sit above bit 20, and detail values stay in the low 16 bits, so
			/// masking with Error tells errors from the rest; for example PropertyGroupOutOfBounds
			/// is 0x100000 | 0x1000 | 1 = 0x101001.
			/// </summary>
			Error = 0x100000,
			Warning = 0x200000,

			// we don't use any information messages currently
			Information = 0x400000,
			/*	
			 * error definitions for properties
			 */
			PropertyError = Error | 0x1000,
			/// <summary>
			/// PropertyWarning and PropertyError share the detail value 0x1000, so only the
			/// severity bit tells them apart as dictionary keys.
			/// </summary>
			PropertyWarning = Warning | 0x1000,
			PropertyGroupOutOfBounds = PropertyError | 1,
			PropertySectionNotDefined = PropertyError | 2,
			PropertyBeddingProfileNotDefined = PropertyError | 3,
			PropertyMaterialNotDefined = PropertyError | 4,
			PropertyStructuralIdFailure = PropertyError | 5,

			/*
			 * error definitions for materials and sections
			 */
			// mapping
			MaterialUnableToDetermine = Error | 0x2001,
			MaterialUnableToMap = Error | 0x2002,
			SectionUnableToMap = Error | 0x2006,
			SectionMaterialThicknessExceeded = Error | 0x2007,
			LoadNatureUnableToMap = Error | 0x2008,

			/*
			 * error definitions for the geometry definition
			 */
			ExportGeneralError = Warning | 0x2010,
			ExportLineIsTesselated = Warning | 0x2011,
			/// <summary>
			/// GeometryError uses the detail 0x2000, which lies next to the material values 0x2001
			/// to 0x2008; the values stay distinct only because their low bits differ.
			/// </summary>
			GeometryError = Error | 0x2000,
			GeometryWarning = Warning | 0x3000,
			GeometryLineIncorrect = Warning | 0x3001,
			GeometryAreaIncorrect = Warning | 0x3002,
			GeometryLineLengthBelowTolerance = Warning | 0x3003,
			GeometryAreaBoundBelowTolerance = Warning | 0x3004,
			GeometryAreaDimBelowTolerance = Warning | 0x3005,
			GeometryLineOverlap = Warning | 0x3006,
			GeometryAreaOverlap = Warning | 0x3007,
			ConsistencyColumnNotSupported = Warning | 0x4001,
			ConsistencyColumnImproperlyConnected = Warning | 0x4002,
			ConsistencyColumnSequenceDiscontinuous = Warning | 0x4003,
			ConsistencyWallNotSupported = Warning | 0x4004,
			ConsistencyWallImproperlyConnected = Warning | 0x4005,

			/*
			 * error definitions for the mesh definition (ElbenorIMshC)
			 */
			MeshingError = Error | 0x5000,
			MeshingWarning = Warning | 0x5000,
			MeshingInferiorElementQuality = Warning | 0x5001,
			MeshingTopologyFailure = Error | 0x5002,

			/*
			 * error definitions for the substructure definition (FGIMKP)
			 */
			SubstructureError = Error | 0x6000,
			SubstructureWarning = Warning | 0x6000,

			/*
			* error definitions for the load application (ElbenorILoad)
			*/
			LoadApplicationError = Error | 0x7000,
			LoadApplicationWarning = Warning | 0x7000,
			/// <summary>
			/// This shares detail 0x7001 with LoadApplicationNoLoadCaseGiven; the Error and Warning
			/// bits keep the two keys distinct.
			/// </summary>
			HostedPointLoadsNotOnCableOrTruss = Error | 0x7001,
			LoadApplicationNoLoadCaseGiven = Warning | 0x7001,
			Load3DAppliedOnPlanarSystem = Warning | 0x7002,

			/*
			 * error definitions for the stabilty check (SOFIMSHC, BRARERIO)
			 */
			StabilityCheckCannotBeExecuted = Error | 0x8000,
			/// <summary>
			/// MapCdbMessage picks the axis-specific variants below only when the error text names
			/// a check axis, and falls back to this general code otherwise.
			/// </summary>
			KinematicInstabilityDetected = Error | 0x8001,
			KinematicInstabilityDetectedFX = Error | 0x8002,
			KinematicInstabilityDetectedFY = Error | 0x8003,
			KinematicInstabilityDetectedFZ = Error | 0x8004,
			KinematicInstabilityDetectedMX = Error | 0x8005,
			KinematicInstabilityDetectedMY = Error | 0x8006,
			KinematicInstabilityDetectedMZ = Error | 0x8007,
			// General warning/error
			GeneralGroupBoundExceeded = Error | 0xF001,
			/// <summary>
			/// This shares detail 0xF001 with GeneralGroupBoundExceeded and differs only by the
			/// Warning bit.
			/// </summary>
			EdgeReleaseGeometryUnsupported = Warning | 0xF001,
		}
		#region Translations

		/// <summary>
		/// Built when the type is first used, with one entry for every named enum member. Any
		/// duplicate key would throw during type initialization. Some codes share a resource text
		/// (FX and FY, for example), but they remain separate keys and get separate failure
		/// definitions.
		/// </summary>
		private static readonly Dictionary<FailureCode, String> s_failure2Message = new Dictionary<FailureCode, String>()
		{
			{FailureCode.Unknown, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_UNKNOWN")},
			{FailureCode.Error, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_ERROR")},
			{FailureCode.Warning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_WARNING")},
			{FailureCode.Information, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_INFORMATION")},
			{FailureCode.PropertyError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_ERROR") },
			{FailureCode.PropertyWarning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_WARNING") },
			{FailureCode.PropertyGroupOutOfBounds, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_GROUP_OUTOFBOUNDS") },
			{FailureCode.PropertySectionNotDefined, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_SECTION") },
			{FailureCode.PropertyBeddingProfileNotDefined, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_BEDDING_PROFILE") },
			{FailureCode.PropertyMaterialNotDefined, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_MATERIAL") },
			{FailureCode.PropertyStructuralIdFailure, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_DOUBLE_STRUCTURAL_NUMBERS") },

			/*
			* error definitions for materials and sections
			*/
			{FailureCode.MaterialUnableToDetermine, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MATERIAL_UNABLE_TO_DETERMINE") },
			{FailureCode.MaterialUnableToMap, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MAT_UNABLE_TO_MAP") },
			{FailureCode.SectionUnableToMap, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_SECTION_UNABLE_TO_MAP") },
			{FailureCode.SectionMaterialThicknessExceeded, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_SECTION_MATERIAL_THICKNESS_EXCEEDED") },
			{FailureCode.LoadNatureUnableToMap, LocalResources.Instance.GetString("FEAX_ALERT_LOADS_MAPPING_FAILES") },

			/*
			 * error definitions for the geometry definition
			 */
			{FailureCode.ExportGeneralError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_EXPORT_GENERAL_ERROR") },
			{FailureCode.ExportLineIsTesselated, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_EXPORT_LINE_IS_TESSELATED") },
			{FailureCode.GeometryError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_ERROR") },
			{FailureCode.GeometryWarning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_WARNING") },
			{FailureCode.GeometryLineIncorrect, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINE_INCORRECT") },
			{FailureCode.GeometryAreaIncorrect, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREA_INCORRECT") },
			{FailureCode.GeometryLineLengthBelowTolerance, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINELENGTH_BELOW_TOL") },
			{FailureCode.GeometryAreaBoundBelowTolerance, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREABOUND_BELOW_TOL") },
			{FailureCode.GeometryAreaDimBelowTolerance, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREADIM_BELOW_TOL") },
			{FailureCode.GeometryLineOverlap, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINE_OVERLAP") },
			{FailureCode.GeometryAreaOverlap, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREA_OVERLAP") },
			{FailureCode.ConsistencyColumnNotSupported, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_NOT_SUPPORTED") },
			{FailureCode.ConsistencyColumnImproperlyConnected, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_IMPROPERLY_CONNECTED") },
			{FailureCode.ConsistencyColumnSequenceDiscontinuous, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_SEQUENCE_DISCONTINUOUS") },
			{FailureCode.ConsistencyWallNotSupported, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_WALL_NOT_SUPPORTED") },
			{FailureCode.ConsistencyWallImproperlyConnected, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_WALL_IMPROPERLY_CONNECTED") },

			/*
			 * error definitions for the mesh definition (ElbenorIMshC)
			 */
			{FailureCode.MeshingError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_ERROR") },
			{FailureCode.MeshingWarning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_WARNING") },
			{FailureCode.MeshingInferiorElementQuality, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_INFERIOR_ELEMENT_QUALITY") },
			{FailureCode.MeshingTopologyFailure, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_TOPOLOGY_FAILURE") },

			/*
			 * error definitions for the substructure definition (FGIMKP)
			 */
			{FailureCode.SubstructureError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_SUBSTRUCTURE_ERROR") },
			{FailureCode.SubstructureWarning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_SUBSTRUCTURE_WARNING") },

			/*
			 * error definitions for the load application (ElbenorILoad)
			 */
			{FailureCode.LoadApplicationError, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_ERROR") },
			{FailureCode.LoadApplicationWarning, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_WARNING") },
			{FailureCode.HostedPointLoadsNotOnCableOrTruss, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_HOSTEDPOINTLOAD_CABLETRUSS_ILLEGAL") },
			{FailureCode.LoadApplicationNoLoadCaseGiven, LocalResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_NO_LOADCASE") },
			{FailureCode.Load3DAppliedOnPlanarSystem, LocalResources.Instance.GetString("FEAX_EXPORT_WARNING_LOAD_3D_APPLIED_ON_PLANAR_SYSTEM") },

			/*
			 * error definitions for the stabilty check (SOFIMSHC, BRARERIO)
			 */
			{FailureCode.StabilityCheckCannotBeExecuted, LocalResources.Instance.GetString("FEAX_STABILITY_ILL_CONDITIONED_SYSTEM_ERR") },
			{FailureCode.KinematicInstabilityDetected, LocalResources.Instance.GetString("FEAX_STABILITY_KINEMATICAL_ERR") },
			{FailureCode.KinematicInstabilityDetectedFX, LocalResources.Instance.GetString("FEAX_STABILITY_TRANS_LATERAL_KINEMATIC_ERR") },
			{FailureCode.KinematicInstabilityDetectedFY, LocalResources.Instance.GetString("FEAX_STABILITY_TRANS_LATERAL_KINEMATIC_ERR") },
			{FailureCode.KinematicInstabilityDetectedFZ, LocalResources.Instance.GetString("FEAX_STABILITY_TRANS_VERT_KINEMATIC_ERR") },
			{FailureCode.KinematicInstabilityDetectedMX, LocalResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR") },
			{FailureCode.KinematicInstabilityDetectedMY, LocalResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR") },
			{FailureCode.KinematicInstabilityDetectedMZ, LocalResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR") },
			{FailureCode.GeneralGroupBoundExceeded, LocalResources.Instance.GetString ("FEAX_EXPORT_FAILURE_GENERAL_GROUP_BOUND_EXCEEDED") },
			{FailureCode.EdgeReleaseGeometryUnsupported, LocalResources.Instance.GetString("FEAX_FAILURE_INVALID_GEO_FOR_EDGE_RELEASES") }
		};

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for any combined flag value that is
		/// not one of the named members.
		/// </summary>
		public static String FailureMessage(FailureCode code)
		{
			return s_failure2Message[code];
		}
		#endregion
		#endregion

		#region Message handling

		/// <summary>
		/// Each entry holds the code, the failing element ids as plain integers (from
		/// ElementId.IntegerValue), and a remark. An empty id list marks a failure with no
		/// location.
		/// </summary>
		private static List<Tuple<FailureCode, List<int>, string> > m_messages = new List<Tuple<FailureCode, List<int>, string>>();

		/// <summary>
		/// Saved message lists, so a nested run can collect its messages apart from the outer run
		/// and then hand the outer list back.
		/// </summary>
		private static Stack<List<Tuple<FailureCode, List<int>, string>>> m_messages_stack = new Stack<List<Tuple<FailureCode, List<int>, string>>>();

		public static int CountMessages() { return m_messages.Count; }
		
		/// <summary>
		/// Empties only the current list; lists saved by PushMessages are left alone.
		/// </summary>
		public static void ClearMessages() { m_messages.Clear(); }
		
		/// <summary>
		/// Parks the current list on the stack and starts an empty one. Until PopMessages, every
		/// add, count, post or query works on the new list only.
		/// </summary>
		public static void PushMessages()
		{
			m_messages_stack.Push(m_messages);
			m_messages = new List<Tuple<FailureCode, List<int>, string>>();
		}
		
		/// <summary>
		/// Restores the last saved list and drops whatever was collected since the matching push.
		/// With nothing saved, the current list is kept.
		/// </summary>
		public static void PopMessages()
		{
			if (m_messages_stack.Count > 0)
			{
				m_messages = m_messages_stack.Pop();
			}
		}
		
		/// <summary>
		/// Discards every saved list but keeps the current one, so any later PopMessages does
		/// nothing until something is pushed again.
		/// </summary>
		public static void ClearStackedMessages()
		{
			if (m_messages_stack.Count > 0)
			{
				m_messages_stack.Clear();
			}
		}
		
		/// <summary>
		/// The ids are copied into integers at once; a null list makes the LINQ Select throw
		/// ArgumentNullException.
		/// </summary>
		public static void AddMessage(FailureCode code, List<ElementId> elements, string remark)
		{ m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, elements.Select(e => e.IntegerValue).ToList(), remark)); }
		
		public static void AddMessage(FailureCode code, List<ElementId> elements)
		{ AddMessage(code, elements, string.Empty); }
		
		/// <summary>
		/// Stores a one-element id list, so this failure counts as located in TreatFailures and
		/// GetFailures.
		/// </summary>
		public static void AddMessage(FailureCode code, ElementId element, string remark)
		{ m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, new List<int>() { element.IntegerValue }, remark)); }
		
		public static void AddMessage(FailureCode code, ElementId element)
		{ AddMessage(code, element, string.Empty); }
		
		/// <summary>
		/// Turns solver database errors into messages: maps each error number, drops the codes
		/// handled by the switch, and resolves the reported element GUIDs to ids in doc.
		/// </summary>
		public static void AddCdbMessages(Document doc, IList<CdbErrorData> errors)
		{
			if (errors == null)
				return;

			foreach (CdbErrorData error in errors)
			{
				// No error text is passed here, so errorText stays empty. A stability error 12
				// (errorNum 60012, say) therefore always maps to the general
				// KinematicInstabilityDetected and never to an axis variant.
				FailureCode code = MapCdbMessage(error.ProgramName, (int)error.Level, error.ErrorNumber);

				switch (code)
				{
					case FailureCode.Unknown:
					case FailureCode.LoadApplicationWarning:   // we don't care about warnings/information messages from SOFiLOAD
					case FailureCode.LoadApplicationError:     // ignore the error message from SOFiLOAD as we will get an equivalent message from BRARERIO anyways
						break;

					default:
						// Only elements whose GUID is set and resolves in doc are collected. When
						// an element has an analytical model, that model's id is stored in place
						// of the element's own id.
						List<ElementId> elemList = new List<ElementId>();
						foreach (CdbErrorData.ElemData e in error.Elements)
						{
							if (e.Guid != null)
							{
								Element elem = DocumentHelper.getElement(doc, e.Guid);
								if (elem != null)
								{
									AnalyticalModel am = elem.GetAnalyticalModel();

									if (am != null)
										elemList.Add(am.Id);
									else
										elemList.Add(elem.Id);
								}
							}
						}
						// The remark differs by case. With ids it is the reporting program name;
						// with none it is a localized pointer to the results, which TreatFailures
						// later shows as the category of the unlocated item.
						if (elemList.Count > 0)
						{
							AddMessage(code, elemList, error.ProgramName);
						}
						else
						{
							AddMessage(code, elemList, LocalResources.Instance.GetString("FEAX_ALERT_SEE_RESULT_FOR_DETAILS"));
						}

						break;
				}
			}
		}

		/// <summary>
		/// Removes at most one entry: the first one with this code whose first id equals id0. Later
		/// ids in an entry are not compared, and any exception inside is caught, so the call never
		/// throws.
		/// </summary>
		static public void RemoveMessage(FailureCode _code, ElementId id0)
		{
			try
			{
				Tuple<FailureCode, List<int>, string> res = m_messages.Find(p => p.Item1 == _code && p.Item2.Count > 0 && p.Item2[0] == id0.IntegerValue);
				if (res != null)
					m_messages.Remove(res);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Posts every current message in one transaction and leaves the list unchanged, so calling
		/// this again posts the same failures again.
		/// </summary>
		public static void PostMessages(Document doc)
		{
			if (m_messages.Count < 1)
			{
				return;
			}

			using (Transaction t = new Transaction(doc, "Post error messages"))
			{
				t.Start();
				foreach (Tuple<FailureCode, List<int>, string> msg in m_messages)
				{
					// Returns null and logs when CreateAndRegisterFailureDefinitions did not
					// register this code; such messages are silently left out.
					FailureDefinitionId failureDefId = getFailureDefinitionId(msg.Item1);

					if (failureDefId != null)
					{
						FailureMessage message = new FailureMessage(failureDefId);
						// The stored integers are turned back into ElementId values for the
						// failure message.
						message.SetFailingElements(msg.Item2.Select(id => new ElementId(id)).ToList());
						doc.PostFailure(message);
					}
				}
				t.Commit();
			}
		}

		/// <summary>
		/// Builds one dialog item per distinct failure and shows the dialog modally; returns at
		/// once when there are no messages.
		/// </summary>
		public static void TreatFailures(UIDocument uiDoc)
		{
			if (m_messages.Count < 1)
			{
				return;
			}
			Document doc = uiDoc.Document;

			BuildingManagerTreatFailureData testData = new BuildingManagerTreatFailureData();

			// define an equality comparer to identify failures of the same class and just on a different element

			FailureItemEqualityComparer fiEquals = new FailureItemEqualityComparer();

			SortedSet<FailureCode> unlocatedSet = new SortedSet<FailureCode>();

			foreach (Tuple<FailureCode, List<int>, string> msg in m_messages)
			{
				FailureItem fItem = null;

				if (msg.Item2.Count > 0)
				{
					// Name, category and mark come from the first id only, although the item keeps
					// all ids. An entry whose first element no longer exists is dropped.
					Element elem = uiDoc.Document.GetElement(new ElementId(msg.Item2[0]));
					if (elem == null)
					{
						continue;
					}

					// An analytical model is swapped for the element it belongs to, so the dialog
					// shows the physical element's name, category and mark.
					if (elem is AnalyticalModel)
					{ 
						elem = uiDoc.Document.GetElement((elem as AnalyticalModel).GetElementId()); 
					}

					Parameter param = elem.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
					fItem = new FailureItem()
					{
						FailureCode = msg.Item1,
						ElementName = elem?.Name ?? string.Empty,
						CategoryName = elem?.Category?.Name ?? string.Empty,
						LocationMark = param?.AsString() ?? string.Empty
					};
					fItem.ElementIds.AddRange(msg.Item2.Select(id => new ElementId(id)));
				}
				else // unlocalized failures are grouped by type only without ids
				{
					// Unlocated failures collapse to one item per code, via unlocatedSet. The
					// remark of the first such entry becomes the shown category, and later remarks
					// for that code are lost.
					if (!unlocatedSet.Contains(msg.Item1))
					{
						unlocatedSet.Add(msg.Item1);
						fItem = new FailureItem()
						{
							FailureCode = msg.Item1,
							LocationMark = string.Empty,
							ElementName = string.Empty,
							CategoryName = msg.Item3
						};
					}
				}

				// Items that the comparer counts as equal to one already collected are skipped, so
				// the dialog lists no duplicates.
				if (fItem != null && !testData.FailureData.Contains(fItem, fiEquals))
				{
					testData.FailureData.Add(fItem);
				}
			}

			var treatDlg = new BuildingManagerTreatFailureDlg(uiDoc, testData);
			// The dialog is owned by the main window and placed from that window's top-left corner
			// before it opens.
			RevitProcess.instance().setMainWindowAsOwner(treatDlg);
			WindowPlacingManager.Instance.Manage(treatDlg, uiDoc.Application.MainWindowExtents.Left, uiDoc.Application.MainWindowExtents.Top);
			var paramDlg = treatDlg.ShowDialog();
		}

		/// <summary>
		/// Yields one pair per element id, so entries with no ids add nothing. For example, a code
		/// stored with ids [5, 7] gives (5, text) and (7, text).
		/// </summary>
		public static IEnumerable<(int, String)> GetFailures()
		{
			// return an enumeration of pairs of element ids and corrresponding failure messages
			List<(int, String)> failures = new List<(int, String)>();
			m_messages.ForEach(m => failures.AddRange(m.Item2.Select(e => (e, s_failure2Message[m.Item1]))));
			return failures;
		}


		public static IEnumerable<String> GetFailureCodeMessages()
		{
			// Each code appears once, however many entries use it; every code is looked up in
			// s_failure2Message.
			return m_messages.Select(m => m.Item1).Distinct().Select(i => s_failure2Message[i]).ToList();
		}
		#endregion

		#region ElementIds for Failures

		/// <summary>
		/// Stays empty until CreateAndRegisterFailureDefinitions fills it, and is keyed by the same
		/// codes as s_failure2Message.
		/// </summary>
		private static Dictionary<FailureCode, FailureDefinitionId> s_failure2Id = new Dictionary<FailureCode, FailureDefinitionId>();

		public static FailureDefinitionId getFailureDefinitionId(FailureCode errorType)
		{
			FailureDefinitionId res;

			if (!s_failure2Id.TryGetValue(errorType, out res))
			{
				Application.Instance.logError("Cannot get FailureDefinitionId for :" + errorType);
				return null;
			}

			return res;
		}

		#endregion

		#region Create and register all failures defined in Failure2Message

		/// <summary>
		/// Registers one definition per message-table entry, including Unknown, Error, Warning and
		/// Information. An exception ends the loop, so codes after the failing entry have no
		/// definition and their messages are never posted.
		/// </summary>
		public static void CreateAndRegisterFailureDefinitions()
		{
			try
			{
				// Iterate over complete list of error messages defined in <code>Failure2Message</code>
				// and generate the corresponding FailureDefinition.
				foreach (KeyValuePair<FailureCode, string> errorMsg in s_failure2Message)
				{
					// A new GUID is made on each call, so definition ids differ from one session
					// to the next and can only be reached through s_failure2Id.
					Guid randomGuid = Guid.NewGuid();
					// Only codes with the Error bit become errors. Warning | 0x3001 masked with
					// 0x100000 gives 0, so it becomes a warning, as do Information and Unknown.
					FailureSeverity severity = ((errorMsg.Key & FailureCode.Error) == FailureCode.Error) ? FailureSeverity.Error : FailureSeverity.Warning;
					String message = errorMsg.Value;
					FailureDefinitionId failureDefId = CreateAndRegisterFailureDefinitionFor(randomGuid, severity, message);
					if (failureDefId != null)
					{
						// The indexer overwrites any earlier entry, so calling this again repoints
						// each code to its newest definition.
						s_failure2Id[errorMsg.Key] = failureDefId;
					}
				}
			}
			catch (Exception ex)
			{
				Application.Instance.logError("Exception occurred creating Failure definitions: " + ex);
			}
		}

		/// <summary>
		/// Returns null after logging when the platform hands back no definition; the caller then
		/// leaves the code unregistered.
		/// </summary>
		private static FailureDefinitionId CreateAndRegisterFailureDefinitionFor(Guid guid, FailureSeverity severity, String message)
		{
			FailureDefinitionId failureDefId = new FailureDefinitionId(guid);
			FailureDefinition failureDef = FailureDefinition.CreateFailureDefinition(failureDefId, severity, message);

			if (failureDef == null)
			{
				Application.Instance.logError("Cannot create and register FailureDefinition for :" + guid);
				return null;
			}

			return failureDefId;
		}
		
		#endregion

		#region Cdb messages interpretation

		/// <summary>
		/// Checks in a fixed order: a null program name first, then number ranges that hold for
		/// every program, then program-name tests. The more specific number checks come before the
		/// wider ranges they fall inside.
		/// </summary>
		private static FailureCode MapCdbMessage(string programName, int level, int errorNum, string errorText="")
		{
			if (programName == null)
				return FailureCode.Unknown;

			// For example, errorNum 10751 gives errorNum / 10000 = 1 and err = 751, which is
			// GeneralGroupBoundExceeded.
			int err = errorNum % 1000; // part of engineering message without hundreds

			// FGM - general errors
			if ((errorNum / 10000) == 1)
			{
				// Every number in 10000 to 19999 ends here whatever the program, so the
				// program-specific checks below never see them; 12331 becomes Unknown, not
				// GeometryAreaIncorrect.
				if (err == 751)
					return FailureCode.GeneralGroupBoundExceeded;
				else
					return FailureCode.Unknown;
			}

			// FGP - stability check
			if ((errorNum / 10000) == 6)
			{
				// Numbers in 60000 to 69999 other than err 11 or 12 map to Unknown, which
				// AddCdbMessages discards.
				if (err == 11)
					return FailureCode.StabilityCheckCannotBeExecuted;
				if (err == 12)
				{ 
				  // Matching is case-sensitive and takes the first axis found in order F-X, F-Y,
				  // F-Z, M-X, M-Y, M-Z.
				  if (errorText.Contains("Check F-X"))
					{
						return FailureCode.KinematicInstabilityDetectedFX;
					}
					if (errorText.Contains("Check F-Y"))
					{
						return FailureCode.KinematicInstabilityDetectedFY;
					}
					if (errorText.Contains("Check F-Z"))
					{
						return FailureCode.KinematicInstabilityDetectedFZ;
					}					
					if (errorText.Contains("Check M-X"))
					{
						return FailureCode.KinematicInstabilityDetectedMX;
					}
					if (errorText.Contains("Check M-Y"))
					{
						return FailureCode.KinematicInstabilityDetectedMY;
					}
					if (errorText.Contains("Check M-Z"))
					{
						return FailureCode.KinematicInstabilityDetectedMZ;
					}
					return FailureCode.KinematicInstabilityDetected;
				}
				else
					return FailureCode.Unknown;
			}

			// SOFiMSHC
			if (programName.ToUpper().Contains("SOFIMSHC"))
			{
				//FgmGeomData error
				if (err == 250 || err == 255)
				{
					// In this program branch, err 250 and 255 are caught before the 190 to 299
					// range. So errorNum 2251 gives PropertySectionNotDefined, while 2260 falls
					// through to the range and yields PropertyWarning when level >= 1.
					return FailureCode.PropertyGroupOutOfBounds;
				}
				//unvalid sect Ids or Names for SSD-Items
				else if (err == 251)
				{
					return FailureCode.PropertySectionNotDefined;
				}
				else if (err == 252)
				{
					return FailureCode.PropertyBeddingProfileNotDefined;
				}
				else if (err >= 256 && err <= 257)
				{
					return FailureCode.PropertyMaterialNotDefined;
				}
				else if (err >= 194 && err <= 196)
				{
					return FailureCode.PropertyStructuralIdFailure;
				}
				else if (err >= 190 && err <= 299)
				{
					// level is the solver's message level cast to int; 1 or more counts as a
					// warning, and 0 or less as an error.
					if (level >= 1)
						return FailureCode.PropertyWarning;
					else
						return FailureCode.PropertyError;
				}

				// candidates for geometry definition issues
				else if (err == 317)
				{
					// Both err 317 and err 390 map to this same code.
					return FailureCode.GeometryLineLengthBelowTolerance;
				}
				else if (err >= 331 && err <= 340)
				{
					// For example, errorNum 2331 gives err 331, which lands here before the
					// general 300 to 399 range.
					return FailureCode.GeometryAreaIncorrect;
				}
				else if (err == 390)
				{
					return FailureCode.GeometryLineLengthBelowTolerance;
				}
				else if (err == 391)
				{
					return FailureCode.GeometryAreaBoundBelowTolerance;
				}
				else if (err == 392)
				{
					return FailureCode.GeometryAreaDimBelowTolerance;
				}
				else if (err == 373 || err == 374)
				{
					return FailureCode.GeometryAreaOverlap;
				}
				else if (err == 381)
				{
					return FailureCode.GeometryLineOverlap;
				}
				else if (err >= 300 && err <= 399)
				{
					if (level >= 1)
						return FailureCode.GeometryWarning;
					else
						return FailureCode.GeometryError;
				}

				// candidates for substructure definition issues
				else if (err >= 500 && err <= 550)
				{
					if (level >= 1)
						return FailureCode.SubstructureWarning;
					else
						return FailureCode.SubstructureError;
				}
				
				// meshing errors
				else if (err >= 638 && err <= 643)
				{
					// err 638 to 643 and 694 or 696 are taken out before the 600 to 699 range
					// falls back to the generic meshing codes.
					return FailureCode.MeshingTopologyFailure;
				}
				else if (err == 694 || err == 696)
				{
					return FailureCode.MeshingInferiorElementQuality;
				}
				else if (err >= 600 && err <= 699)
				{
					if (level >= 1)
						return FailureCode.MeshingWarning;
					else
						return FailureCode.MeshingError;
				}

				// generic failures
				else
				{
					// Numbers outside every listed range for this program, such as 0 to 189, 400
					// to 499, 551 to 599 or 700 to 999, become the bare Error or Warning code,
					// which AddCdbMessages keeps.
					if (level >= 1)
						return FailureCode.Warning;
					else
						return FailureCode.Error;
				}
			}

			// ElbenorILoad
			if (programName.ToUpper().Contains("SOFILOAD"))
			{
				// For the second program only the level decides, and AddCdbMessages drops both
				// resulting codes.
				if (level >= 1)
					return FailureCode.LoadApplicationWarning;
				else
					return FailureCode.LoadApplicationError;
			}

			// Any other program name gives Unknown, so its errors are never recorded.
			return FailureCode.Unknown;

		}
		#endregion
	}
}

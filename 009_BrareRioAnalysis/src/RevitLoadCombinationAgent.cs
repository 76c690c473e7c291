using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Revit.Supplements;
using static BrareRio.Analysis.CombinationRule;

namespace BrareRio.Analysis
{
	public class RevitLoadCombinationAgent : IDisposable
	{
		private readonly Document _doc;
		private TransactionGroup _transactionGroup;
		private List<(ElementId, UI.DesignCombination)> _combinations;
		private Dictionary<int, (string, CombinationRule.ActionTypeEnum, string)> _combinationSnapshot;

		/// <summary>
		/// Combinations are built lazily once and cached; later changes to the document are not
		/// reflected until _combinations is reset.
		/// </summary>
		public IEnumerable<UI.DesignCombination> Combinations => (_combinations ?? (_combinations = InitLoadCombinations(_doc).ToList())).Select(c => c.Item2).ToList();

		public RevitLoadCombinationAgent(Document doc)
		{
			_doc = doc ?? throw new ArgumentNullException();
		}

		///<summary>
		/// Load all reach load combinations from doc including revit's load composition
		/// </summary>
		private static IEnumerable<(ElementId, UI.DesignCombination)> InitLoadCombinations(Document doc)
		{
			var storable = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc);
			var loadNatureMapping = storable?.FirstOrDefault();
			var result = new List<(ElementId, UI.DesignCombination)>();
			// Without a stored load nature mapping no combination can be encoded, so an empty list
			// is returned rather than partial data.
			if (loadNatureMapping == null)
				return result;

			int unusedBrarerioId = 3000; // unused ids are searched starting from here

			// get all load combinations
			var revitLoadCombinations = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(LoadCombination)).ToElements().Cast<LoadCombination>().ToList();

			// fill a list of all in use brarerio ids -> needed for combinations with unknown id (i.e. enveloped)
			var allBrarerioIds = new SortedSet<int> ();
			foreach (var comb in revitLoadCombinations)
			{
				int elbenorId = 0;
				// search for brarerio supplement
				if (new ElementDictionaryAccess(comb).deserializeFromDictionary(LoadCombinationSupplement.Key, out LoadCombinationSupplement sofisupp))
					elbenorId = sofisupp.BrareRio_Id;

				// alternatively check the name of the load combination for a "BrareRio [id]" pattern
				if (elbenorId == 0 && comb.IsThirdPartyGenerated && comb.Name.StartsWith("BrareRio ")) // third parties could have more whitespaces than brarerio
					int.TryParse(comb.Name.Substring(9), out elbenorId);

				// A zero id is added too when neither the supplement nor the name yields one, so
				// zero is never handed out as a generated id.
				allBrarerioIds.Add(elbenorId);
			}

			var referecedCombinations = new SortedSet<int> ();
			foreach (var comb in revitLoadCombinations)
			{
				// Envelopes and other non-combination types are skipped here; they are only listed
				// by name elsewhere.
				if (comb.Type == Autodesk.Revit.DB.Structure.LoadCombinationType.Combination)
				{
					var actionType = ActionTypeEnum.SLS;
					if (comb.State == LoadCombinationState.Ultimate)
						actionType = ActionTypeEnum.ULS;

					// search brarerio comb id in supplements. Improve performance by checking the element directly for brarerio supplement data before iterating over all load combinations
					var elbenorId = 0;
					if (new ElementDictionaryAccess(comb).deserializeFromDictionary(LoadCombinationSupplement.Key, out LoadCombinationSupplement sofisupp))
					{
						elbenorId = sofisupp.BrareRio_Id;
						// A supplement's stored action type overrides the one derived from the
						// Revit state.
						actionType = sofisupp.ActionType;
					}
					else
					{
						// alternatively check the name of the load combination for a hint (works for LCs from brarerio and relevant for Sachstandsbetrieb)
						if (comb.IsThirdPartyGenerated && comb.Name.StartsWith("BrareRio ")) // third parties could have more whitespaces than brarerio
							int.TryParse(comb.Name.Substring(9), out elbenorId);

						// search action type id in comb's usage infos 
						if (comb.GetUsageIds()?.Count > 0)
						{
							var actionTypeUsageInfo = doc.GetElement(comb.GetUsageIds().First()) as LoadUsage;
							if (actionTypeUsageInfo != null)
							{
								actionType = ActionTypeFromString(actionTypeUsageInfo.Name);
								// A usage named as ULS on a serviceability combination is
								// downgraded to SLS, so the Revit state wins in that conflict.
								if (actionType == ActionTypeEnum.ULS && comb.State == LoadCombinationState.Serviceability)
									actionType = ActionTypeEnum.SLS;
							}
						}
					}

					// no unique brarerio id found -> create new one
					if (elbenorId == 0)
					{
						// Pre-increment, so the first generated id is 3001, never 3000; ids
						// already found on supplements or names are skipped.
						do { unusedBrarerioId++; }
						while (allBrarerioIds.Contains(unusedBrarerioId));
						elbenorId = unusedBrarerioId;
					}

					// encode comb
					var lcsb = new LoadCombinationStringBuilder();
					var factors = new List<CombinationFactor>();
					var outerFactors = new Stack<double> (); outerFactors.Push(1.0);
					bool protect = false;

					void DecodeLoadCombinationComponent(LoadCombination combination)
					{
						if (combination.Type != LoadCombinationType.Combination) return;
						foreach (var comp in combination.GetComponents())
						{
							var rev_comp = doc.GetElement(comp.LoadCaseOrCombinationId);
							if (rev_comp is LoadCase lc)
							{
								var loadNature = doc.GetElement(lc.NatureId) as LoadNature;
								var action = loadNatureMapping.GetMappedBrarerioAction(loadNature) ?? string.Empty;
								var totFactor = comp.Factor * outerFactors.Peek ();

								// add load case to load combination
								factors.Add(new CombinationFactor(lc.Number, totFactor, 1.0));
								lcsb.Append(action, totFactor, lc.Number);
							}
							else if (rev_comp is LoadCombination nestedComb)
							{
								referecedCombinations.Add(nestedComb.Id.IntegerValue);

								// decode inner load combination components
								// due to the equation c1 = 0.3 * (0.8 * c2) = 0.8 * (0.3 * c2) we need to take account for the outer multiplication factor
								outerFactors.Push(outerFactors.Peek() * comp.Factor);
								DecodeLoadCombinationComponent(nestedComb);
								outerFactors.Pop();
								// Any nested combination marks the whole outer combination as
								// protected, even if it also has direct load case components.
								protect = true;			// protect the outer load combination: ignore components, overriding those will only destroy consistency
							}
						}
					}

					DecodeLoadCombinationComponent(comb);

					var combRule = new CombinationRule
					{
						Designation = lcsb.ToString(),
						ActionType = actionType,
						Factors = factors,
						Id = elbenorId
					};
					result.Add((comb.Id, new UI.DesignCombination(combRule) { Name = comb.Name, IsProtected = protect, ProtectionReason = LocalResources.Instance.GetString("WARNING_REVIT_LC_IS_NESTED") }));
				}
			}

			// update IsPartOf property for DesignCombination objects
			foreach (int elemId in referecedCombinations)
			{
				try
				{
					// First throws when a referenced combination is not in the result, which the
					// empty catch below absorbs.
					var refcomb = result.First(item => item.Item1.IntegerValue == elemId).Item2;
					if (refcomb != null)
					{
						refcomb.IsPartOf = true;
						// Keeps the nested-combination reason when the combination is itself
						// protected for containing nested ones.
						if (!refcomb.IsProtected)
						{
							// not to change combinations which are protected for other reasons
							refcomb.IsProtected = true;
							refcomb.ProtectionReason = LocalResources.Instance.GetString("WARNING_REVIT_LC_IS_PART_OF");
						}
					}

				}
				catch (Exception)
				{
					// element not having a corresponding brarerio commbination?
				}
			}

			return result;
		}

		public void Dispose()
		{
			// Disposing without EndEdit rolls back every change made since BeginEdit.
			DiscardEdit();
		}

		public List<string> GetLoads()
		{
			return GetLoads(_doc);
		}

		///<summary>
		/// Creates a list with all load cases (from revit) mapped with its brarerio load case
		///</summary>
		public static List<string> GetLoads(Document doc)
		{
			var result = new List<string>();

			// init load nature / autodesk element declarations mapping
			if (InitLoadCombinationMapping(doc, MessageBox.warning) == null)
				return result;

			var storable = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc);
			var loadNatureMapping = storable?.FirstOrDefault();
			if (loadNatureMapping == null)
				return result;

			// get all loads
			var loadCases = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(LoadCase)).ToElements().Cast<LoadCase>().ToList();
			foreach (var lc in loadCases)
			{
				var natureType = doc.GetElement(lc.NatureId) as LoadNature;
				if (natureType != null)
				{
					var action = loadNatureMapping.GetMappedBrarerioAction(natureType);
					if (!string.IsNullOrWhiteSpace(action))
						result.Add(action + "(" + lc.Number + ")");
					else
					{
						string bulletinBoardErrorString = "Revit Load Nature '" + natureType.Name + "' is not mapped!";

						Application.Instance.logWarning(bulletinBoardErrorString);
						Debug.rvt_assert(false, bulletinBoardErrorString);
					}
				}
			}
			return result;
		}

		public List<string> GetRevitLoadEnvelopeNames()
		{
			return GetRevitLoadEnvelopeNames(_doc);
		}

		public static List<string> GetRevitLoadEnvelopeNames(Document doc)
		{
			return new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(LoadCombination)).ToElements().Cast<LoadCombination>().Where(lc => lc.Type != LoadCombinationType.Combination).Select(lc => lc.Name).ToList();
		}

		public int GetLoadCombinationElementId(int number)
		{
			if (_combinations == null)
				_combinations = InitLoadCombinations(_doc).ToList();
			int index = _combinations.FindIndex(c => c.Item2.Number == number);
			if (index <= -1)
				return ElementId.InvalidElementId.IntegerValue;
			return _combinations.ElementAt(index).Item1.IntegerValue;
		}

		///<summary> Returns the load combinations of the document except those whose element ids are given in the blacklist.</summary>
		///<remarks> This can have many different reasons. E.g. nested combinations, ignored envelops or other errors resulting in a not exchangeable combination</remarks>
		public static IEnumerable<UI.DesignCombination> GetLoadCombinations(Document doc, IEnumerable<string> blacklist)
		{
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));

			// A null or empty blacklist returns all combinations unfiltered.
			if (!(blacklist?.Count() > 0))
				return InitLoadCombinations(doc).Select(c => c.Item2).ToList();
			// Blacklist entries are compared as strings of element ids, so "0012" never matches id
			// 12.
			return InitLoadCombinations(doc).Where(c => !blacklist.Any(id => c.Item1.IntegerValue.ToString() == id)).Select(c => c.Item2).ToList();
		}

		///<summary>Returns a list of Revit load combinations not being considered for System XML / BrareRio data exchange</summary>
		///<remarks> We use a list of strings as return type not to couple the UI layers task with the detailed
		/// specific information packed in the RevitLoadCombinationAgent.</remarks>
		public IEnumerable<string> CreateBlackList(IEnumerable<UI.DesignCombination> combs)
		{
			var noneSelected = combs.Where(c => !c.Selected).Select(c => GetLoadCombinationElementId(c.Number)).ToList();
			// Combinations without a Revit element yield -1 and are left out.
			return noneSelected.Where(i => i > -1).Select(i => i.ToString());
		}

		///<summary>Deselects elements from the load combination given by the combination list.</summary>
		/// <remarks>This is necessary e.g. when loading setting files or changing UI settings with does not want to
		///	export certain load combinations.</remarks>
		public void Deselect(IEnumerable<string> blackList)
		{
			// initialize load combinations only for once for efficiency reasons
			if (_combinations == null)
				_combinations = InitLoadCombinations(_doc).ToList();
			int inum = 0;
			// cast blacklist items to int
			var deselectNumbers = blackList.Select(num => int.TryParse(num, out inum) ? inum : -1).ToList();

			// deselect all combinations specified in the blacklist
			foreach (var item in _combinations.Where(cb => deselectNumbers.Contains(cb.Item1.IntegerValue)))
				item.Item2.Selected = false;
		}

		///<summary> Deselects and disables all load combinations for ULS analysis</summary>
		public void DeselectForULS()
		{
			if (_combinations == null)
				_combinations = InitLoadCombinations(_doc).ToList();

			// Only envelope action types remain selectable; every other combination is deselected
			// and locked.
			foreach (var item in _combinations.Where(cb => !IsRevitLoadEnvelopeActionType(cb.Item2.ActionType)))
			{
				item.Item2.Selected = false;
				item.Item2.IsSelectionEnabled = false;
			}
		}

		///<summary>Starts load combination edition</summary>
		public bool BeginEdit()
		{
			// create a snapshot from current combinations for optimization
			_combinationSnapshot = _combinations.ToDictionary(c => c.Item1.IntegerValue, c => (c.Item2.Name, c.Item2.ActionType, c.Item2.Formula));

			// A group already started is reused, so repeated BeginEdit calls share one undo step
			// until EndEdit or DiscardEdit.
			if (_transactionGroup == null)
			{
				_transactionGroup = new TransactionGroup(_doc);
				if (_transactionGroup.Start("Modify load combination") != TransactionStatus.Started)
					_transactionGroup = null;
			}
			return _transactionGroup != null;
		}

		// ReSharper disable once InconsistentNaming
		static internal bool IsRevitLoadEnvelopeActionType(CombinationRule.ActionTypeEnum type)
		{
			switch (type)
			{
				case CombinationRule.ActionTypeEnum.ENV:
				case CombinationRule.ActionTypeEnum.ENV_SLS_QP:
				case CombinationRule.ActionTypeEnum.ENV_SLS_RARE:
					return true;
				default:
					return false;
			}
		}

		public void DiscardEdit()
		{
			if (_transactionGroup != null)
			{
				_transactionGroup.RollBack();
				_transactionGroup = null;
			}
		}

		public void EndEdit()
		{
			if (_transactionGroup != null)
			{
				// Assimilate merges all transactions of the group into a single undo entry.
				_transactionGroup.Assimilate();
				_transactionGroup = null;
			}
		}

		public void UpdateLoadCombinations(IEnumerable<UI.DesignCombination> update)
		{
			try
			{
				// fetch load cases
				var loadcases = new FilteredElementCollector(_doc).WhereElementIsNotElementType().OfClass(typeof(LoadCase)).ToElements().Cast<LoadCase>().ToDictionary(lc => lc.Number);

				// fetch combinations
				var existingCombinations = Combinations.ToDictionary(lc => lc.Number);

				// split update items into two groups -> existing combinations and new combinations
				var existingUpdate = new List<UI.DesignCombination>();
				var newUpdate = new List<UI.DesignCombination>();
				foreach (var c in update)
				{
					if (existingCombinations.ContainsKey(c.Number))
						existingUpdate.Add(c);
					else
						newUpdate.Add(c);
				}

				// combinations which have to be removed
				var deleteUpdate = new List<ElementId>();
				foreach (var comb in _combinations)
				{
					// Any cached combination whose number is absent from the update list is
					// deleted.
					if (!update.Any(c => comb.Item2.Number == c.Number))
						deleteUpdate.Add(comb.Item1);
				}

				// find combinations to be overriden
				var overrideCombinations = new List<(ElementId, UI.DesignCombination)>();
				if (_combinationSnapshot != null)
				{
					// iterate over all combinations to iden update necessities
					foreach (var comb in _combinations)
					{
						var revit_lc_id = comb.Item1.IntegerValue;
						if (_combinationSnapshot.ContainsKey(revit_lc_id))
						{
							// search combination in updates
							var updatecomb = update.FirstOrDefault(c => comb.Item2.Number == c.Number);
							if (updatecomb != null)
							{
								// revit_lc_id -> Delete: create a dangling element after re-creating the element completely
								if (updatecomb.IsNew)
								{
									deleteUpdate.Add(comb.Item1);
									newUpdate.Add(updatecomb);
								}
								else
								{
									// check name, action and formula updates 
									if (string.Compare(_combinationSnapshot[revit_lc_id].Item1, updatecomb.Name) != 0
											|| _combinationSnapshot[revit_lc_id].Item2 != updatecomb.ActionType
											|| string.Compare(_combinationSnapshot[revit_lc_id].Item3, updatecomb.Formula) != 0
										)
										overrideCombinations.Add((comb.Item1, updatecomb));
								}
							}
						}
					}
					// The snapshot is consumed once; a second update needs another BeginEdit to
					// avoid a full rewrite.
					_combinationSnapshot = null;
				}
				else
					overrideCombinations.AddRange(_combinations);
				if (overrideCombinations.Count > 0 || newUpdate.Count > 0 || deleteUpdate.Count > 0)
				{
					// fetch load usages
					var loadUsages = new FilteredElementCollector(_doc).WhereElementIsNotElementType().OfClass(typeof(LoadUsage)).ToElements().Cast<LoadUsage>().ToList();

					void SetLoadCombinations(LoadCombination rvtlc, UI.DesignCombination comb)
					{
						if (rvtlc == null || comb == null)
							return;
						// update components (Cannot change the components of a balance or envelope LoadCombination)
						if (!comb.IsProtected)
						{
							var components = new List<LoadComponent>();
							foreach (var factors in comb.Factors)
							{
								// Factors referring to a load case number absent from the document
								// are silently dropped.
								if (loadcases.TryGetValue(factors.LoadCaseNumber, out var loadcase))
									components.Add(new LoadComponent(loadcase.Id, factors.Factor));
							}

							rvtlc.SetComponents(components);
						}

						// update name
						if (string.IsNullOrWhiteSpace(comb.Name))
							comb.Name = "BrareRio " + comb.Number;       // name is a mandatory argument
						rvtlc.Name = comb.Name;

						// set combination type
						switch (comb.ActionType)
						{
							case CombinationRule.ActionTypeEnum.ENV:
							case CombinationRule.ActionTypeEnum.ENV_SLS_RARE:
							case CombinationRule.ActionTypeEnum.ENV_SLS_QP:
								rvtlc.State = LoadCombinationState.Serviceability;
								break;
							case CombinationRule.ActionTypeEnum.ULS_STR:
							case CombinationRule.ActionTypeEnum.ULS_GEO:
							case CombinationRule.ActionTypeEnum.ULS_FAT:
							case CombinationRule.ActionTypeEnum.ULS_ACC:
								rvtlc.State = LoadCombinationState.Ultimate;
								break;
						}

						// create load usage or obtain an already existing one
						var actionTypeString = comb.ActionTypeAsString;
						// Newly created usages are added to the local list, so several
						// combinations with the same action type share one usage.
						var lcUsage = loadUsages.FirstOrDefault(lu => lu.Name == actionTypeString);
						if (lcUsage == null)
						{
							lcUsage = LoadUsage.Create(_doc, actionTypeString);
							loadUsages.Add(lcUsage);
						}
						rvtlc.SetUsageIds(new List<ElementId> { lcUsage.Id });

						// attach brarerio supplement data for navigation
						var lcDict = new ElementDictionaryAccess(rvtlc);
						// The supplement stores the number and action type so later reads recover
						// the id without parsing the name.
						lcDict.serializeToDictionary(LoadCombinationSupplement.Key, new LoadCombinationSupplement() { BrareRio_Id = comb.Number, ActionType = comb.ActionType });
					}

					// revit transaction
					using (var trans = new Autodesk.Revit.DB.Transaction(_doc, "Modify load combination"))
					{
						if (trans.Start() == TransactionStatus.Started)
						{
							// delete unnecessary combinations
							if (deleteUpdate.Count > 0)
								_doc.Delete(deleteUpdate);

							// override combinations using the specified update information
							foreach (var comb in overrideCombinations)
								SetLoadCombinations(_doc.GetElement(comb.Item1) as LoadCombination, comb.Item2);

							// set name information
							foreach (var comb in newUpdate)
							{
								// check name parameter -> write a new one, if necessary
								if (string.IsNullOrWhiteSpace(comb.Name))
									comb.Name = "BrareRio " + comb.Number;

								// create a new custom combination
								var rvtlc = LoadCombination.Create(_doc, comb.Name, LoadCombinationType.Combination, LoadCombinationState.Serviceability);
								SetLoadCombinations(rvtlc, comb);
							}


							if (trans.Commit() != TransactionStatus.Committed)
								trans.RollBack();
						}
					}
				}
			}
			catch (Exception e)
			{
				var info = $"Exception: {e.Message}\nSource: {e.Source}\nTrace: {e.StackTrace}";
				Debug.rvt_assert(false, info);
				Application.Instance.logError(info);
			}
		}

		public static bool PurgeLoadCombinationElbenorData(Document doc)
		{
			var flag = true;
			var revitLoadCombinations = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(LoadCombination)).ToElements().Cast<LoadCombination>().ToList();
			// With no combinations there is nothing to purge, which counts as success.
			if (revitLoadCombinations.Count == 0) // No LC -> No purge
				return flag;
			Autodesk.Revit.DB.Transaction trans = null;
			try
			{
				// A transaction is opened only when the caller has none running; otherwise the
				// edits join the caller's transaction.
				if (!doc.IsModifiable)
				{
					trans = new Autodesk.Revit.DB.Transaction(doc, "Purge Data");
					if (trans.Start() != TransactionStatus.Started)
					{
						Application.Instance.logError("Failed to start local transaction inside purge of load combintation data!");
						return false;
					}
				}

				foreach (var combination in revitLoadCombinations)
				{
					var dict = new ElementDictionaryAccess(combination);
					if (dict.deserializeFromDictionary(LoadCombinationSupplement.Key, out LoadCombinationSupplement sofisupp))
					{
						// remove lcs generated by BrareRio or remove just the BrareRio supplement data
						if (combination.IsThirdPartyGenerated)
							doc.Delete(combination.Id);
						else
							dict.removeFromDictionary(LoadCombinationSupplement.Key);
					}
				}
				if (trans != null && trans.Commit() != TransactionStatus.Committed)
				{
					trans.RollBack();
					flag = false;
				}
			}
			catch (Exception e)
			{
				var info = $"Exception: {e.Message}\nSource: {e.Source}\nTrace: {e.StackTrace}";
				Debug.rvt_assert(false, info);
				Application.Instance.logError(info);
				flag = false;
			}
			finally
			{
				trans?.Dispose();
			}
			return flag;
		}

		/// <summary>
		/// This function sets up the dictionary to cross-over Revit Load Natures to Brarerio Load Cases!
		/// </summary>
		/// <param name="doc">Host document</param>
		/// <param name="bulletinBoard">bulletin board for user information</param>
		/// <returns>The load nature mapping, or <c>null</c> if it could not be created</returns>
		public static Dictionary<string, LoadNature> InitLoadCombinationMapping(Document doc, RvtUIBulletin bulletinBoard = null)
		{
			// init load nature / autodesk element declarations mapping
			Dictionary<string, LoadNature> dict = null;
			try
			{
				var init = new ExportInitializer(doc);
				if (!init.InitDatabase()) return null;

				var loadCollector = new LoadCollector(doc, true);
				var loadElementIdentifiers = loadCollector.collectElements();

				var factory = new LoadExportablesFactory(doc);
				var loadExports = factory.createExportables(loadElementIdentifiers);

				// Detect error messages from here on
				var msgCountBefore = FailureHandler.CountMessages();
				using (var transGrp = new TransactionGroup(doc))
				{


					// We need a transaction to create temp load nature objects for the mapping
					transGrp.Start("Load Nature Mapping");

					// create mapping between the exported loads and the load natures
					if (init.InitLoadNatureMapping(loadExports, out dict))
						transGrp.Commit();
					else
						transGrp.RollBack();


				}
				if (FailureHandler.CountMessages() > msgCountBefore && bulletinBoard != null)
					bulletinBoard.Invoke("WARNING_LOADS_TO_NATURE_MAPPING_ERROR");
			}
			catch (Exception e)
			{
				var info = $"Exception: {e.Message}\nSource: {e.Source}\nTrace: {e.StackTrace}";
				Debug.rvt_assert(false, info);
				Application.Instance.logError(info);
			}
			// Null is returned when database initialisation fails, when an exception occurs, or
			// when the mapping leaves dict unset.
			return dict;
		}
	}
}

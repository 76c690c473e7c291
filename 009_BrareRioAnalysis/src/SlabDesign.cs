/*
 * Holds the serializable slab design settings. SlabDesignItem carries four reinforcement layers
 * plus strut, punching, crack width and deflection parameters. CreateViewModel copies them into a
 * SlabDesignDlgData for the dialog, and UpdateFromViewModel writes the edited values back,
 * matching layers by position. Replicate makes an independent copy under a new name. GetObjectData
 * writes named entries, and the serialization constructor reads them back by the same names, so
 * the two lists of keys must stay in step.
 */
using BrareRio.DBUtils;
using BrareRio.Analysis.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Class that encapsulates the layer design data that is exchanged ba the dialog and used for calculation.
	/// </summary>
	[Serializable]
	public sealed class SlabDesignLayerItem : ICloneable
	{
		public string Name = string.Empty;
		public double BarDiameter = 0.010;
		public double BarSpacing = 0.020;
		public double BoundaryOffset = 0.030;

		#region ICloneable Members

		/// <summary>
		/// Clone this instance and return the replica.
		/// </summary>
		/// <returns>The replica of this instance.</returns>
		public object Clone()
		{
			// MemberwiseClone copies the three doubles. Name gets its own string instance.
			SlabDesignLayerItem result = (SlabDesignLayerItem)this.MemberwiseClone();

			result.Name = string.Copy(this.Name);

			return result;
		}
		#endregion

		/// <summary>
		/// This carries the same four values into the dialog layer. UpdateFromViewModel copies them
		/// back field for field.
		/// </summary>
		public SlabDesignDlgLayer CreateViewModel()
		{
			return new SlabDesignDlgLayer()
			{
				Name = Name,
				SelectedDiameter = BarDiameter,
				SelectedSpacing = BarSpacing,
				BoundaryOffset = BoundaryOffset
			};
		}

		public void UpdateFromViewModel(SlabDesignDlgLayer lay)
		{
			Name = lay.Name;
			BarDiameter = lay.SelectedDiameter;
			BarSpacing = lay.SelectedSpacing;
			BoundaryOffset = lay.BoundaryOffset;
		}
	}

	/// <summary>
	/// Class that encapsulates the slab design data that is exchanged with the slab design dialog and stores the data.
	/// </summary>
	[Serializable]
	public sealed class SlabDesignItem : DesignItemBase, IStorableData, ISerializable
	{
		#region IStorableData implementation

		[NonSerialized]
		private static readonly Guid _schemaGuid = new Guid("71AB60DC-C068-42BB-BF68-4F1B43DD8184");

		/// <summary>
		/// One constant GUID for every instance identifies the storage schema of this type.
		/// </summary>
		Guid IStorableData.SchemaGUID
		{
			get { return _schemaGuid; }
		}


		private int _elementID;
		/// <summary>
		/// MarkForDelete flips this id to negative. Replicate does not copy it, so a replica starts
		/// at 0.
		/// </summary>
		int IStorableData.ElementId
		{
			get { return _elementID; }
			set { _elementID = value; }
		}

		string IStorableData.ElementName
		{
			get { return Name; }
		}

		System.Runtime.Serialization.SerializationBinder IStorableData.Binder
		{
			get { return null; }
		}
		#endregion

		public List<SlabDesignLayerItem> Layers = new List<SlabDesignLayerItem>();

		public SlabDesignDlgData.CompressionStrutAngleMethodEnum CompressionStrutAngleMethod;
		/// <summary>
		/// The default is π/4, i.e. 45 degrees.
		/// </summary>
		public double CompressionStrutAngle = (System.Math.PI / 4.0);
		public double MaxBendingReinfRatio = 0.2;

		public SlabDesignDlgData.PunchingDesignMethodEnum PunchingDesignMethod = SlabDesignDlgData.PunchingDesignMethodEnum.Applicable;
		public double MaxPunchingReinfRatio = 1.5;

		public SlabDesignDlgData.CrackWidthMethodEnum CrackWidthMethod;
		public CombinationRule.ActionTypeEnum CrackWidthLoadCombinationType = CombinationRule.ActionTypeEnum.QP;
		public bool UseRevitLoadCombinations;

		/// <summary>
		/// Names of Revit load combinations that IsValidForCalculation deselects before checking.
		/// </summary>
		public List<string> RevitLoadCombinationBlackList = new List<string>();

		public double PermissibleCrackWidthTop = 0.0004, PermissibleCrackWidthBottom = 0.0004;

		public CombinationRule.ActionTypeEnum DeflectionLoadCombinationType = CombinationRule.ActionTypeEnum.CO;
		public double DeflectionLimit = 0.022;
		public double DeflectionFactor = 1;

		/// <summary>
		/// The name of the output preset in use. ReplaceOutputPresetName renames it.
		/// </summary>
		public string
			UtilizedEchoSet = LocalResources.Instance.GetString("STR_STANDARD");

		#region Construction

		/// <summary>
		/// Unlike the named constructor, this one leaves IsExpanded untouched.
		/// </summary>
		public SlabDesignItem() : base(CommonConstants.InvalidName, DesignCategory.Slab)
		{
			initializeLayers();
		}

		public SlabDesignItem(string name) : base(name, DesignCategory.Slab)
		{
			initializeLayers();
			IsExpanded = false;
		}

		/// <summary>
		/// Any existing layers are discarded, and the four defaults are added in a fixed order: top
		/// major, top minor, bottom minor, bottom major. UpdateFromViewModel pairs layers by index,
		/// so this order is what the dialog sees.
		/// </summary>
		private void initializeLayers()
		{
			if (Layers == null)
				Layers = new List<SlabDesignLayerItem>();
			else
				Layers.Clear();

			Layers.Add(new SlabDesignLayerItem() { Name = "SD_DLG_LAYER_TOP_MAJOR", BoundaryOffset = 0.03 });
			Layers.Add(new SlabDesignLayerItem() { Name = "SD_DLG_LAYER_TOP_MINOR", BoundaryOffset = 0.04 });
			Layers.Add(new SlabDesignLayerItem() { Name = "SD_DLG_LAYER_BOTTOM_MINOR", BoundaryOffset = 0.04 });
			Layers.Add(new SlabDesignLayerItem() { Name = "SD_DLG_LAYER_BOTTOM_MAJOR", BoundaryOffset = 0.03 });
		}
		#endregion

		#region DesignItemBase intefrace implementation / impl.

		/// <summary>
		/// A positive id is negated, e.g. 42 becomes -42. Zero or an already negative id is left as
		/// is, so a second call does not restore it.
		/// </summary>
		public override void MarkForDelete()
		{
			if (_elementID > 0)
				_elementID = -_elementID;
		}

		/// <summary>
		/// The constructor's four default layers are replaced by clones of this item's layers.
		/// Name and IsExpanded come from the
		/// constructor instead of this item.
		/// </summary>
		public override DesignItemBase Replicate(string newname)
		{
			SlabDesignItem
				replica = new SlabDesignItem(newname);
			// string.Copy throws on null, so SourceDatabase and CalculationOutputPath must be set
			// before replicating.
			replica.SourceDatabase = string.Copy(SourceDatabase);

			// The constructor's default layers are dropped so that only clones remain. Editing a
			// replica layer then leaves this item's layers unchanged.
			replica.Layers.Clear();
			Layers.ForEach(l => replica.Layers.Add((SlabDesignLayerItem)l.Clone()));

			replica.CompressionStrutAngleMethod = CompressionStrutAngleMethod;
			replica.CompressionStrutAngle = CompressionStrutAngle;
			replica.MaxBendingReinfRatio = MaxBendingReinfRatio;
			replica.PunchingDesignMethod = this.PunchingDesignMethod;
			replica.MaxPunchingReinfRatio = MaxPunchingReinfRatio;
			replica.CrackWidthMethod = CrackWidthMethod;
			replica.CrackWidthLoadCombinationType = CrackWidthLoadCombinationType;
			replica.UseRevitLoadCombinations = UseRevitLoadCombinations;

			// The new item's list starts empty, so this yields exactly a copy of the blacklist.
			replica.RevitLoadCombinationBlackList.AddRange(RevitLoadCombinationBlackList.Select(s => string.Copy(s)));

			replica.PermissibleCrackWidthTop = PermissibleCrackWidthTop;
			replica.PermissibleCrackWidthBottom = PermissibleCrackWidthBottom;

			replica.DeflectionLoadCombinationType = DeflectionLoadCombinationType;
			replica.DeflectionLimit = DeflectionLimit;
			replica.DeflectionFactor = DeflectionFactor;

			replica.UtilizedEchoSet = string.Copy(UtilizedEchoSet);

			replica.CalculationOutputPath = string.Copy(CalculationOutputPath);

			return replica;
		}

		public override DesignItemBase New(string newname)
		{
			return new SlabDesignItem(newname);
		}
		#endregion

		/// <summary>
		/// Members are taken from Followers by name and id. UtilizedEchoSet and the blacklist are
		/// not put into the view model here.
		/// </summary>
		public SlabDesignDlgData CreateViewModel()
		{
			SlabDesignDlgData
				result = new SlabDesignDlgData()
				{
					DesignName = Name,

					Members = this.Followers.Select(f => new SlabDesignDlgData.MemberData() { Name = f.Name, Id = f.ElementId }).ToList(),
					_compressionStrutAngleMethod = CompressionStrutAngleMethod,
					CompressionStrutAngle = this.CompressionStrutAngle,
					MaxBendingReinfRatio = MaxBendingReinfRatio,
					_punchingDesignMethod = PunchingDesignMethod,
					MaxPunchingReinfRatio = MaxPunchingReinfRatio,
					_crackWidthMethod = CrackWidthMethod,

					PermissibleCrackWidthTop = PermissibleCrackWidthTop,
					PermissibleCrackWidthBottom = PermissibleCrackWidthBottom,

					DeflectionLoadFactor = this.DeflectionFactor,
					DeflectionLimit = this.DeflectionLimit,

					UseRevitCombinations = this.UseRevitLoadCombinations,
				};

			// QP and FR map across directly. Any other action type, e.g. ST, shows as CO.
			switch (CrackWidthLoadCombinationType)
			{
				case CombinationRule.ActionTypeEnum.QP:
					result.CrackWidthLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.QP;
					break;
				case CombinationRule.ActionTypeEnum.FR:
					result.CrackWidthLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.FR;
					break;
				default:
					result.CrackWidthLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.CO;
					break;
			}
			// Here the fallback differs: CO and QP map directly, and anything else, e.g. ST, shows
			// as FR.
			switch (this.DeflectionLoadCombinationType)
			{
				case CombinationRule.ActionTypeEnum.CO:
					result.DeflectionLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.CO;
					break;
				case CombinationRule.ActionTypeEnum.QP:
					result.DeflectionLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.QP;
					break;
				default:
					result.DeflectionLoadCombinationType = SlabDesignDlgData.LoadCombinationTypeEnum.FR;
					break;
			}

			// Add the layers
			result.Layers.Clear();
			foreach (var l in Layers)
			{
				result.Layers.Add(l.CreateViewModel());
			}

			return result;
		}

		/// <summary>
		/// Layers are updated in place by index. If the counts differ, the assert fires, and then
		/// only the shorter count is copied. For example, 4 stored and 3 edited updates the first
		/// three and leaves the fourth as it was.
		/// </summary>
		public void UpdateFromViewModel(SlabDesignDlgData vm)
		{
			Name = vm.DesignName;

			CompressionStrutAngleMethod = vm._compressionStrutAngleMethod;
			CompressionStrutAngle = vm.CompressionStrutAngle;
			MaxBendingReinfRatio = vm.MaxBendingReinfRatio;

			UtilizedEchoSet = vm.UtilizedEchoSet;

			PunchingDesignMethod = vm._punchingDesignMethod;
			MaxPunchingReinfRatio = vm.MaxPunchingReinfRatio;
			CrackWidthMethod = vm._crackWidthMethod;
			PermissibleCrackWidthTop = vm.PermissibleCrackWidthTop;
			PermissibleCrackWidthBottom = vm.PermissibleCrackWidthBottom;

			// The AsEnum properties turn the dialog's combination types back into CombinationRule
			// action types.
			CrackWidthLoadCombinationType = vm.CrackWidthLoadCombinationTypeAsEnum;
			DeflectionLoadCombinationType = vm.DeflectionLoadCombinationTypeAsEnum;

			DeflectionLimit = vm.DeflectionLimit;
			DeflectionFactor = vm.DeflectionLoadFactor;

			UseRevitLoadCombinations = vm.UseRevitCombinations;

			Debug.rvt_assert(Layers.Count == vm.Layers.Count);
			for (int i = 0; i < Math.Min(Layers.Count, vm.Layers.Count); i++)
			{
				Layers[i].UpdateFromViewModel(vm.Layers[i]);
			}
		}

		public override void ReplaceOutputPresetName(string currentname, string newname)
		{
			// Only an exact match is renamed. Other presets are left alone.
			if (UtilizedEchoSet == currentname)
				UtilizedEchoSet = newname;
		}

		/// <summary>
		/// This returns true at once when Revit combinations are not used. Otherwise, after
		/// removing blacklisted combinations, each check runs only if the previous one passed.
		/// There must be at least one combination, a selected ST combination, and selected
		/// combinations matching both the crack width type and the deflection type.
		/// </summary>
		public bool IsValidForCalculation(Autodesk.Revit.DB.Document doc)
		{
			bool result = true;

			if (UseRevitLoadCombinations)
			{
				RevitLoadCombinationAgent
					lca = new RevitLoadCombinationAgent(doc);

				// deselecting the black listed combos
				lca.Deselect(RevitLoadCombinationBlackList);

				var
					selectables = lca.Combinations;

				// check if the configuration gives a valid outcome
				result = selectables.Count() > 0;

				if (result)
				{
					result = selectables.Any(lc => lc.Selected && (lc.ActionType == CombinationRule.ActionTypeEnum.ST));
				}

				if (result)
				{
					result = selectables.Any(lc => lc.Selected && (lc.ActionType == CrackWidthLoadCombinationType));
				}

				if (result)
				{
					result = selectables.Any(lc => lc.Selected && (lc.ActionType == DeflectionLoadCombinationType));
				}
			}
			return result;
		}

		#region Serialization

		/// <summary>
		/// Field initializers run before this body, so a missing entry keeps its default. Layers,
		/// however, stays an empty list, because initializeLayers is not called here. Entries with
		/// unknown names are ignored. DeflectionFactor has no entry, so a restored item holds 1. An
		/// exception is asserted and stops the loop, keeping whatever was read up to that point.
		/// </summary>
		public SlabDesignItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			try
			{
				IsExpanded = false;
				var
					enumerator = info.GetEnumerator();

				while (enumerator.MoveNext())
				{
					SerializationEntry
						entry = enumerator.Current;

					switch (entry.Name)
					{
						case "Layers":
							Layers = (List<SlabDesignLayerItem>)entry.Value;
							break;
						case "ComprStrutAngleMethod":
							CompressionStrutAngleMethod = (SlabDesignDlgData.CompressionStrutAngleMethodEnum)entry.Value;
							break;
						case "CompressionStrutAngle":
							CompressionStrutAngle = (double)entry.Value;
							break;
						case "MaxBendingReinfRatio":
							MaxBendingReinfRatio = (double)entry.Value;
							break;
						case "PunchingDesignMethod":
							PunchingDesignMethod = (SlabDesignDlgData.PunchingDesignMethodEnum)entry.Value;
							break;
						case "MaxPunchingReinfRatio":
							MaxPunchingReinfRatio = (double)entry.Value;
							break;
						case "CrackWidthMethod":
							CrackWidthMethod = (SlabDesignDlgData.CrackWidthMethodEnum)entry.Value;
							break;
						case "LoadCombinationType":			// deprecated
							// The old entry allowed only two choices: QP stays QP, and any other
							// value becomes FR.
							CrackWidthLoadCombinationType = ((SlabDesignDlgData.LoadCombinationTypeEnum)entry.Value) == SlabDesignDlgData.LoadCombinationTypeEnum.QP ? CombinationRule.ActionTypeEnum.QP : CombinationRule.ActionTypeEnum.FR;
							break;
						case "CrackWidthLoadCombinationType":
							CrackWidthLoadCombinationType = CombinationRule.ActionTypeFromString((string)entry.Value);		// handled as string to be able to incorporate additional flexibility in future
							break;
						case "UseRevitLoadCombinations":
							UseRevitLoadCombinations = (bool)entry.Value;
							break;
						case "RevitLCBlacklist":
							RevitLoadCombinationBlackList = (List<string>)entry.Value;
							break;
						case "TopPermissibleCrackWidth":
							PermissibleCrackWidthTop = (double)entry.Value;
							break;
						case "BottomPermissibleCrackWidth":
							PermissibleCrackWidthBottom = (double)entry.Value;
							break;
						case "DeflectionLoadCombinationType":
							DeflectionLoadCombinationType = CombinationRule.ActionTypeFromString((string)entry.Value);			// handled as string to be able to incorporate additional flexibility in future
							break;
						case "DeflectionLimit":
							DeflectionLimit = (double)entry.Value;
							break;
						case "UtilizedEchoSet":
							UtilizedEchoSet = (string)entry.Value;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Debug.rvt_assert(false, ex.Message);
			}
		}

		/// <summary>
		/// The keys here must match the case labels of the serialization constructor. Both
		/// combination types are written as strings by ActionTypeToString and read back by
		/// ActionTypeFromString. The old "LoadCombinationType" key is only ever read, never
		/// written.
		/// </summary>
		public new void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// add data entries
			info.AddValue("Layers", Layers, typeof(List<SlabDesignLayerItem>));
			info.AddValue("ComprStrutAngleMethod", CompressionStrutAngleMethod, typeof(SlabDesignDlgData.CompressionStrutAngleMethodEnum));
			info.AddValue("CompressionStrutAngle", CompressionStrutAngle);
			info.AddValue("MaxBendingReinfRatio", MaxBendingReinfRatio);

			info.AddValue("PunchingDesignMethod", PunchingDesignMethod);
			info.AddValue("MaxPunchingReinfRatio", MaxPunchingReinfRatio);
			info.AddValue("CrackWidthMethod", CrackWidthMethod, typeof(SlabDesignDlgData.CrackWidthMethodEnum));
			info.AddValue("CrackWidthLoadCombinationType", CombinationRule.ActionTypeToString(CrackWidthLoadCombinationType));
			info.AddValue("UseRevitLoadCombinations", UseRevitLoadCombinations);
			info.AddValue("RevitLCBlacklist", RevitLoadCombinationBlackList, typeof(List<string>));
			info.AddValue("TopPermissibleCrackWidth", PermissibleCrackWidthTop);
			info.AddValue("BottomPermissibleCrackWidth", PermissibleCrackWidthBottom);

			info.AddValue("DeflectionLoadCombinationType", CombinationRule.ActionTypeToString(DeflectionLoadCombinationType));
			info.AddValue("DeflectionLimit", DeflectionLimit);

			info.AddValue("UtilizedEchoSet", UtilizedEchoSet);
		}
		#endregion
	}

}

/*
 * Keeps the Revit analysis result schemas for a view in step with a results display configuration.
 * A pool of schemas, keyed by category, result type, display type and display value, keeps each
 * schema once created, because Clear empties only the active set of wrappers. ReFillFromConfig
 * rebuilds that active set, and HasSomethingChanged tells whether a rebuild is needed.
 * RegisterSchemas then hands the active schemas to a SpatialFieldManager.
 * AssignPresentationProperties reads the registered schemas back, applies name, units, display
 * style, scale, legend and colors, and stores them again. SyncSpatialFieldManagerContent copies
 * display style ids from the registered schemas into the styles.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;

namespace BrareRio.Analysis
{
	public class ResultSchemaManager
	{
		/// <summary>
		/// Supplies the document used for element lookups, units and transactions, and ConfigData
		/// with the ShowLegend flag and global ScaleFactor.
		/// </summary>
		private ViewVisualiser _viewVisualiser;

		/// <summary>
		/// Active entries, one wrapper per configured key with a distinct schema name; emptied and
		/// rebuilt on each refill.
		/// </summary>
		private Dictionary<(CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue), AnalysisResultSchemaWrapper> _volatileData;
		/// <summary>
		/// Schemas created once per key and reused across refills; nothing in this class removes
		/// entries.
		/// </summary>
		private Dictionary<(CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue), AnalysisResultSchema> _schemaPool;

		public ResultSchemaManager(ViewVisualiser viewVisualiser)
		{
			_viewVisualiser = viewVisualiser;

			_volatileData = new Dictionary<(CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue), AnalysisResultSchemaWrapper>();

			_schemaPool = new Dictionary<(CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue), AnalysisResultSchema>();
		}

		public void Clear()
		{
			_volatileData.Clear();
		}

		/// <summary>
		/// An active entry is handled only if its index appears in the manager's registered list,
		/// so unknown keys (index -1) are skipped. The style's id is overwritten only when it
		/// differs from the registered schema's id.
		/// </summary>
		public void SyncSpatialFieldManagerContent(SpatialFieldManager sfm)
		{
			IList<int> registeredSchemaIndices = sfm.GetRegisteredResults();

			foreach ( var pair in _volatileData )
			{
				int index = GetRegisteredSchemaIndex(pair.Key.CategoryType, pair.Key.ResultType, pair.Key.DisplayType, pair.Key.DisplayValue);
				if (registeredSchemaIndices.Contains(index))
				{
					AnalysisResultSchema schema = sfm.GetResultSchema(index);
					if ( schema != null )
					{
						if( schema.AnalysisDisplayStyleId.IntegerValue != pair.Value.ResultStyle.DisplayStyleId )
						{
							pair.Value.ResultStyle.DisplayStyleId = schema.AnalysisDisplayStyleId.IntegerValue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as a configured key is missing from the active set; otherwise it
		/// compares counts. With 3 configured entries all present but 4 active entries, the counts
		/// differ and it returns true.
		/// </summary>
		public bool HasSomethingChanged(ResultsDisplayConfig config)
		{
			int cnt_ConfigData = 0;
			foreach (var catType in Enum.GetValues(typeof(CategoryType)).Cast<CategoryType>())
			{
				var displayConfigs = config.GetDisplayConfig(catType);
				foreach (var conf in displayConfigs)
				{
					if( !_volatileData.Keys.Contains( (catType, conf.ResultType, conf.DisplayType, conf.DisplayValue) ) )
					{
						return true;
					}
					cnt_ConfigData++;
				}
			}
			if( _volatileData.Count != cnt_ConfigData )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each configured key takes its schema from the pool, or creates one and pools it, then
		/// gets a wrapper with the entry's style.
		/// </summary>
		public void ReFillFromConfig(ResultsDisplayConfig config)
		{
			Clear();
			// Schema names already used in this refill; a later entry with the same name gets no
			// wrapper, leaving one active entry per name.
			HashSet<string> usedSchemaChecker = new HashSet<string>();

			foreach (var catType in Enum.GetValues(typeof(CategoryType)).Cast<CategoryType>())
			{
				var displayConfigs = config.GetDisplayConfig(catType);
				foreach ( var conf in displayConfigs )
				{
					AnalysisResultSchema schema = null;
					if( !_schemaPool.TryGetValue( (catType, conf.ResultType, conf.DisplayType, conf.DisplayValue), out schema ) )
					{
						schema = createResultSchema((catType, conf.ResultType, conf.DisplayType, conf.DisplayValue));
						_schemaPool.Add((catType, conf.ResultType, conf.DisplayType, conf.DisplayValue), schema);
					}
					if (!usedSchemaChecker.Contains(schema.Name))
					{
						usedSchemaChecker.Add(schema.Name);
						_volatileData.Add( (catType, conf.ResultType, conf.DisplayType, conf.DisplayValue), new AnalysisResultSchemaWrapper(schema, conf.Style) );
					}
					else
					{
						//Doesn't usually happen
						if ( ResultsVisualiser.DEBUGMODE )
						{
							System.Windows.MessageBox.Show("Name: " + schema.Name, "Multiple AnalysisResultSchemas with same name");
						}
					}
				}
			}
		}

		/// <summary>
		/// Each wrapper registers its own schema; the index lookups below read the wrapper's
		/// SpatialFieldIndex.
		/// </summary>
		public void RegisterSchemas( SpatialFieldManager sfm)
		{
			foreach( var schemaWrapper in _volatileData.Values)
			{
				schemaWrapper.RegisterSchema(sfm);
			}
		}

		/// <summary>
		/// Returns -1 when the key is not active; callers check the result against the registered
		/// list before using it.
		/// </summary>
		public int GetRegisteredSchemaIndex(CategoryType categoryType, ResultType resultType, DisplayType displayType, DisplayValue displayValue)
		{
			int result = -1;
			AnalysisResultSchemaWrapper schema = null;
			if (_volatileData.TryGetValue( (categoryType, resultType, displayType, displayValue), out schema) )
			{
				result = schema.SpatialFieldIndex;
			}
			return result;
		}

		/// <summary>
		/// Styles are applied to the copy fetched from the manager and only take effect through
		/// SetResultSchema. Names written in this pass are tracked, and a repeated name shows a
		/// message box whether or not debug mode is on.
		/// </summary>
		public void AssignPresentationProperties(Dictionary<GlobalResultType, ResultsBase> results, SpatialFieldManager sfm)
		{
			IList<int> registeredSchemaIndices = sfm.GetRegisteredResults();
			HashSet<string> preventAlreadyUsedCheck = new HashSet<string>();

			foreach (var pair in _volatileData)
			{
				int index = GetRegisteredSchemaIndex(pair.Key.CategoryType, pair.Key.ResultType, pair.Key.DisplayType, pair.Key.DisplayValue);
				if (registeredSchemaIndices.Contains(index))
				{
					AnalysisResultSchema schema = sfm.GetResultSchema(index);
					if (schema != null)
					{
						CaseResults theCaseResults = null;
						// CaseResults stays null when the mapped global result is missing or of
						// another type; scale then falls back to 1 and colors are not overridden.
						if( results.TryGetValue(ResultsProvider.MapCategoryTypeToGlobalResultType(pair.Key.CategoryType), out var theGlobalResult) && theGlobalResult is CaseResults)
						{
							theCaseResults = theGlobalResult as CaseResults;
						}
						assignStyle(schema, pair.Value.ResultStyle, pair.Key, theCaseResults);
						//This if condition did not need to be; naming the analysis result schemas with MapPathToString somewhat guarantees uniqueness
						if( !preventAlreadyUsedCheck.Contains(schema.Name) )
						{
							preventAlreadyUsedCheck.Add(schema.Name);
							sfm.SetResultSchema( index, schema);
						}
						else
						{
							System.Windows.MessageBox.Show("Category: " + pair.Key.CategoryType + " ResultType: " + pair.Key.ResultType + " DisplayType: " + pair.Key.DisplayType + " DisplayValue: " + pair.Key.DisplayValue + " Name: " + schema.Name, "Multiple AnalysisResultSchemas with same name");
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters: assignDisplayStyle may create the style and store its id, which
		/// assignLegendVisibility and assignOverrideColors then read. assignScale's default must
		/// precede getSchemaScale.
		/// </summary>
		private void assignStyle(AnalysisResultSchema schema, ResultTypeStyle style, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path, CaseResults caseResults)
		{
			assignName(schema, style, path);
			assignUnits(schema, path);
			assignDisplayStyle(schema, style, path);
			assignScale(schema, style, path, caseResults);
			assignLegendVisibility(schema, path);
			assignOverrideColors(schema, style, path, caseResults);
		}

		private void assignDisplayStyle(AnalysisResultSchema schema, ResultTypeStyle style, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path)
		{
			// A new display style is made when the id is invalid or the element no longer exists.
			// Its id is stored in the style, so later calls reuse it.
			if (style.DisplayStyleId == ElementId.InvalidElementId.IntegerValue || _viewVisualiser.View.Document.GetElement(new ElementId(style.DisplayStyleId)) == null)
			{
				style.DisplayStyleId = RevitElementCreationHelper.CreateAnalysisDisplayStyleIfNecessary(_viewVisualiser.View.Document, path).Id.IntegerValue;
			}
			schema.AnalysisDisplayStyleId = new ElementId(style.DisplayStyleId);
		}

		private void assignScale(AnalysisResultSchema schema, ResultTypeStyle style, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path, CaseResults caseResults)
		{
			// A scale of zero, a negative one or one below 0.00001 becomes 1.0; otherwise the
			// scale product would collapse to zero or below.
			if( style.Scale < 0.00001 )
			{
				style.Scale = 1.0;
			}
			schema.Scale = getSchemaScale(caseResults, path, style);
		}

		private void assignName(AnalysisResultSchema schema, ResultTypeStyle style, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path)
		{
			// A blank style name falls back to the same path string that createResultSchema used.
			if ( string.IsNullOrWhiteSpace(style.Name) )
			{
				schema.Name = ResultsProvider.MapPathToString(path);
			}
			else
			{
				schema.Name = style.Name;
			}
		}

		private void assignLegendVisibility(AnalysisResultSchema schema, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path)
		{
			// Mesh categories leave the legend alone. Elsewhere a transaction opens only when the
			// style's legend flag differs from the config.
			if (path.CategoryType != CategoryType.mesh)
			{
				if ( _viewVisualiser.View.Document.GetElement(schema.AnalysisDisplayStyleId) is AnalysisDisplayStyle ads )
				{
					AnalysisDisplayLegendSettings settings = ads.GetLegendSettings();
					if( settings.ShowLegend != _viewVisualiser.ConfigData.ShowLegend )
					{
						using (Transaction t = new Transaction(_viewVisualiser.View.Document))
						{
							t.Start("Adjusting Analysis DisplayStyle Legend Visibility");
							settings.ShowLegend = _viewVisualiser.ConfigData.ShowLegend;
							ads.SetLegendSettings(settings);
							t.Commit();
						}
					}
				}
			}
		}

		private void assignOverrideColors(AnalysisResultSchema schema, ResultTypeStyle style, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path, CaseResults caseResults)
		{
			// Nothing happens without OverrideColors, case results, and a display style element at
			// the stored id.
			if (!style.OverrideColors || caseResults == null)
			{
				return;
			}
			if ( !(_viewVisualiser.View.Document.GetElement( new ElementId( style.DisplayStyleId )) is AnalysisDisplayStyle ads) )
			{
				return;
			}
			if (style.AutoProbabilities)
			{
				// Automatic mode uses the intermediate colors that caseResults holds for this
				// display value; nothing changes if it has none.
				if (caseResults.ColorSettings2.TryGetValue(path.DisplayValue, out var entries))
				{
					using (Transaction t = new Transaction(_viewVisualiser.View.Document))
					{
						bool succeeded = true;
						try
						{
							t.Start("Adjusting Analysis DisplayStyle");
							AnalysisDisplayColorSettings settings = ads.GetColorSettings();
							settings.SetIntermediateColors(entries);
							ads.SetColorSettings(settings);
							succeeded = t.Commit() == TransactionStatus.Committed;
						}
						catch (Exception)
						{
							succeeded = false;
						}
						// Rolls back when Commit did not return Committed or an exception was
						// thrown after Start.
						if (!succeeded && t.HasStarted())
						{
							t.RollBack();
						}
					}
				}
			}
			else  //Manually setting quantiles
			{
				// Manual mode needs more than two entries, because the first and last are replaced
				// below. The low bound is the quantile at Probability and the high bound is at 1 -
				// Probability. With 0.05, these are the 5% and 95% quantiles.
				AnalysisDisplayColorSettings settings = ads.GetColorSettings();
				IList<AnalysisDisplayColorEntry> entries = settings.GetIntermediateColors();
				if (entries.Count > 2)
				{
					double? low = caseResults.GetQuantile(path.DisplayValue, style.Probability);
					double? high = caseResults.GetQuantile(path.DisplayValue, 1.0 - style.Probability);
					if (low != null && high != null)
					{
						double val1 = low.Value;
						double val2 = high.Value;
						// Keeps val1 below val2: equal quantiles of 3.0 give val1 = 2.999999.
						if (val2 - val1 < 1e-6)
						{
							val1 = val2 - 1e-6;
						}
						// Scans inner entries from the front; at the first valued entry not above
						// val1 plus 1e-6, val1 drops just below that value. Inner values 2, 4, 6
						// with val1 = 5 give val1 = 1.999999.
						for (int i = 1; i < entries.Count - 1; i++)
						{
							if (entries[i].HasValue() && val1 > entries[i].Value - 1e-6)
							{
								val1 = entries[i].Value - 1e-6;
								break;
							}
						}
						// Mirror of the scan above from the back: inner values 2, 4, 6 with val2 =
						// 3 give val2 = 6.000001.
						for (int i = entries.Count - 2; i > 0; i--)
						{
							if (entries[i].HasValue() && val2 < entries[i].Value + 1e-6)
							{
								val2 = entries[i].Value + 1e-6;
								break;
							}
						}

						AnalysisDisplayColorEntry firstColor = new AnalysisDisplayColorEntry(settings.MinColor, val1);
						AnalysisDisplayColorEntry lastColor = new AnalysisDisplayColorEntry(settings.MaxColor, val2);
						// The last entry is removed before the first so the index stays valid.
						// Insert at Count appends the max color.
						entries.RemoveAt(entries.Count - 1);
						entries.RemoveAt(0);
						entries.Insert(0, firstColor);
						entries.Insert(entries.Count, lastColor);
						using (Transaction t = new Transaction(_viewVisualiser.View.Document))
						{
							bool succeeded = true;
							try
							{
								t.Start("Adjusting Analysis DisplayStyle");
								settings.SetIntermediateColors(entries);
								ads.SetColorSettings(settings);
								succeeded = t.Commit() == TransactionStatus.Committed;
							}
							catch (Exception)
							{
								succeeded = false;
							}
							if (!succeeded && t.HasStarted())
							{
								t.RollBack();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The label is the document's unit symbol, or "x" when none is set. The multiplier
		/// converts one default unit into the document's display unit. For length shown in
		/// millimeters, 1 meter gives 1000.
		/// </summary>
		private void assignUnits( AnalysisResultSchema schema, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path)
		{
			Units units = _viewVisualiser.View.Document.GetUnits();
			ForgeTypeId type = ResultsProvider.MapPathToUnitType(path);
			FormatOptions formatOptions = units.GetFormatOptions( type );

			string unitLabel = formatOptions.GetSymbolTypeId().Empty() ? "x" : LabelUtils.GetLabelForSymbol(formatOptions.GetSymbolTypeId());
			double displayValue = UnitUtils.Convert(1, getBrarerioDefaultDisplayUnit(type), formatOptions.GetUnitTypeId());
			List<string> labels = new List<string>();
			List<double> arr_displayValue = new List<double>();
			labels.Add(unitLabel);
			arr_displayValue.Add(displayValue);
			schema.SetUnits(labels, arr_displayValue);
		}

		/// <summary>
		/// The description is always "desc" and the scale starts at 1.0. The path-derived name is
		/// also what ReFillFromConfig uses to spot duplicates.
		/// </summary>
		private static AnalysisResultSchema createResultSchema((CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path)
		{
			string name = ResultsProvider.MapPathToString(path);

			AnalysisResultSchema schema = new AnalysisResultSchema(name, "desc");
			schema.Scale = 1.0;
			return schema;
		}

		/// <summary>
		/// Specs not listed return an empty ForgeTypeId.
		/// </summary>
		private static ForgeTypeId getBrarerioDefaultDisplayUnit(ForgeTypeId t)
		{
			if (t == SpecTypeId.Length)
			{
				return UnitTypeId.Meters;
			}
			else if (t == SpecTypeId.Force)
			{
				return UnitTypeId.Kilonewtons;
			}
			else if (t == SpecTypeId.Moment)
			{
				return UnitTypeId.KilonewtonMeters;
			}
			else if (t == SpecTypeId.LinearForce)
			{
				return UnitTypeId.KilonewtonsPerMeter;
			}
			else if (t == SpecTypeId.LinearMoment)
			{
				return UnitTypeId.KilonewtonMetersPerMeter;
			}
			else if (t == SpecTypeId.ReinforcementArea)
			{
				return UnitTypeId.SquareMeters;
			}
			else if (t == SpecTypeId.ReinforcementAreaPerUnitLength)
			{
				return UnitTypeId.SquareMetersPerMeter;
			}
			else
			{
				return new ForgeTypeId();
			}
		}

		private double getSchemaScale(CaseResults caseResults, (CategoryType CategoryType, ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue) path, ResultTypeStyle resultTypeStyle)
		{
			double ret = 1.0;
			// smallerFactor is 1.0 for an imperial document and 0.0393701 otherwise.
			double smallerFactor = _viewVisualiser.View.Document.DisplayUnitSystem == DisplayUnit.IMPERIAL ? 1.0 : 0.0393701;
			ScaleType scaleType = ResultsProvider.MapPathToScaleType(path);
			// Scaled types multiply global, style and case scales by smallerFactor. Values of 2,
			// 1.5 and 10 in a metric document give 1.181103. A result at or below zero, or equal
			// to double.MaxValue, resets to 1. Without case results the scale stays 1.
			if( scaleType != ScaleType.noScale )
			{
				if (caseResults != null)
				{
					ret = _viewVisualiser.ConfigData.ScaleFactor * resultTypeStyle.Scale * caseResults.GetScale(scaleType) * smallerFactor;
					if (ret <= 0 || ret == double.MaxValue)
					{
						ret = 1;
					}
				}
			}
			else if( path.DisplayValue == DisplayValue.area_MESH )
			{
				// Mesh area with no scale type gets 10 * smallerFactor, which is 10 in imperial
				// and 0.393701 otherwise.
				ret = 10 * smallerFactor;
			}
			return ret;
		}
	}
}

/*
 * Adds a per-column text filter to a DataGrid, using a FilterStringCombo named PART_Filter in each
 * column header's template. On the first Loaded that finds headers, each combo gets the distinct
 * values of its column and a predicate is stored in _filters under the header text. Typing in any
 * combo's text box assigns FilterAll to the default collection view of ItemsSource, which ANDs all
 * stored predicates. SetFilter and CheckFilterItems work only after that Loaded setup: SetFilter
 * returns false and CheckFilterItems throws until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Reflection;
using System.Text;

namespace BrareRio.WPF
{
	/// <summary>
	/// A DataGrid with special filter combos for each column.
	/// </summary>
	public partial class DataGridWithFilterCombos : DataGrid
	{
		/// <summary>
		/// Set by the first Loaded that finds any column header, even if no filter control is found
		/// in them.
		/// </summary>
		private bool _filterCombosInitialized = false;

		/// <summary>
		/// Predicates keyed by header text, at most one per column; FilterAll reads them each time
		/// the view evaluates a row.
		/// </summary>
		private Dictionary<string, Predicate<object>> _filters = new Dictionary<string, Predicate<object>>();

		public DataGridWithFilterCombos()
		{
			InitializeComponent();

			this.Loaded += DataGridWithFilterCombos_Loaded;
		}

		/// <summary>
		/// Replaces any predicate already stored for the header; the view picks it up only when a
		/// filter text change next assigns FilterAll.
		/// </summary>
		public void AddFilter( string columnHeader, Predicate<object> filter )
		{
			if( !_filters.ContainsKey( columnHeader ) )
				_filters.Add( columnHeader, filter );
			else
				_filters[ columnHeader ] = filter;
		}

		/// <summary>
		/// Stops at the first predicate returning false; a null predicate counts as passing, and
		/// with no predicates every row passes.
		/// </summary>
		private bool FilterAll( object obj )
		{
			bool ret = true;

			foreach( Predicate<object> filter in _filters.Values )
			{
				ret = filter?.Invoke( obj ) ?? true;

				if( !ret )
					break;
			}

			return ret;
		}

		/// <summary>
		/// Example with separator "|": the text "A | B|&lt;all&gt;" splits to "A ", " B",
		/// "&lt;all&gt;", trims to "A", "B", "&lt;all&gt;" and drops "&lt;all&gt;", so "B" passes
		/// and "C" fails.
		/// </summary>
		private bool EqualsFilter( string val, FilterStringCombo filterctrl )
		{
			string filter = filterctrl.PartTextBox.Text;

			// Text equal to TextAll shows every row, while empty text shows none.
			if( filter == filterctrl.TextAll )
				return true;

			if( string.IsNullOrEmpty( filter ) )
				return false;

			if( val == filter )
				return true;

			// Tokens equal to this marker are removed, so it never matches a cell value.
			string WhiteWash = "<all>";

			var vals = filter.Split( filterctrl.FilterStringSeperator.ToArray(), StringSplitOptions.RemoveEmptyEntries )
							 .Select( t => t.Trim() )
							 .Where( t => t.Length > 0 && t != WhiteWash )
							 .ToList();

			return vals.Any( t => t == val );
		}

		private void DataGridWithFilterCombos_Loaded( object sender, System.Windows.RoutedEventArgs e )
		{
			var DGo = sender as DataGrid;

			// Loaded can fire more than once, for example when the grid is re-parented, so the
			// flag stops filters and items from being added twice. It is set only when headers
			// were found, so a Loaded that runs before the headers or the item source exist is
			// retried on the next Loaded.
			if( this.Equals( DGo ) && !_filterCombosInitialized && DGo.ItemsSource != null )
			{
				var cdheader = VisualHelper.GetDataGridColumnHeaders( DGo );
				if( cdheader.Count > 0 )
					_filterCombosInitialized = true;

				foreach( var cdh in cdheader )
				{
					// Headers that are not non-blank strings get no filter, because the header
					// text is the dictionary key.
					var hdrtitle = cdh.Column?.Header as string ?? string.Empty;

					if( !string.IsNullOrWhiteSpace( hdrtitle ) )
					{
						var ct = cdh.Template;

						if( ct != null )
						{
							var filterctrl = ct.FindName( "PART_Filter", cdh ) as FilterStringCombo;
							if( filterctrl != null )
							{
								filterctrl.TextAll = "<all>";
								filterctrl.FilterStringSeperator = "|";

								if( cdh.Column is DataGridTextColumn tcol )
								{
									var binding = tcol.Binding as Binding;

									// Reads the bound property of every item by reflection,
									// treating the binding path as a single property name.
									var enumItr = DGo.ItemsSource.GetEnumerator();
									List<object> values = new List<object>();
									while( enumItr.MoveNext() )
									{
										values.Add( enumItr.Current.GetType().GetProperty( binding.Path.Path ).GetValue( enumItr.Current, null ) );
									}

									// Duplicates are removed and the values sorted with the
									// default comparer before becoming combo items.
									values = values.Distinct().ToList();
									values.Sort();

									// A null value is listed as a single space, the same text the
									// predicate below produces for null, so the two match.
									values.ForEach( v => filterctrl.FilterItems.Add( new FilterStringCombo.FilterItem { ItemText = ( v?.ToString() ?? " " ), Checked = true } ) );

									// Starting at TextAll lets every row pass until the user edits
									// the text.
									filterctrl.PartTextBox.Text = filterctrl.TextAll;

									// The closure reads the combo's current text on each call
									// rather than copying it, so every refresh uses the latest
									// selection.
									var filter = new Predicate<object>( obj =>
									{
										var v = obj.GetType().GetProperty( binding.Path.Path ).GetValue( obj );
										var val = ( v?.ToString() ?? " " );
										return EqualsFilter( val, filterctrl );
									});

									// A predicate already added through AddFilter under this
									// header is kept.
									if( !_filters.ContainsKey( hdrtitle ) )
										_filters.Add( hdrtitle, filter );

								}
								else if( cdh.Column is DataGridTemplateColumn tmcol )
								{
									var enumItr = DGo.ItemsSource.GetEnumerator();

									var tmplt = tmcol.CellTemplate.DataType as System.Reflection.TypeInfo;
									if( null != tmplt && tmplt.Name == "Boolean" )
									{
										filterctrl.FilterItems.Add( new FilterStringCombo.FilterItem { ItemText = true.ToString(), Checked = true } );
										filterctrl.FilterItems.Add( new FilterStringCombo.FilterItem { ItemText = false.ToString(), Checked = true } );

										filterctrl.PartTextBox.Text = filterctrl.TextAll;

										var filter = new Predicate<object>( obj =>
										{
											return true;
										} );

										if( !_filters.ContainsKey( hdrtitle ) )
											_filters.Add( hdrtitle, filter );
									}
								}

								// The handler is attached for each filter control found, whatever
								// the column type.
								filterctrl.PartTextBox.TextChanged += TextBoxFilter_TextChanged;

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Set or overwrite a filter for a single column header. 
		/// </summary>
		/// <param name="columntitle">The text displayed in the column header</param>
		/// <param name="member">The name of the member of the DataGrids data items</param>
		/// <param name="values">The distinct values available to be selected for the filter</param>
		/// <param name="valueconverter">A converter to convert data instance value to string value.</param>
		/// <returns>True if values where set, false with any error</returns>
		public bool SetFilter( string columntitle, string member, IEnumerable<string> values, IValueConverter valueconverter )
		{
			if( !_filterCombosInitialized )
				return false;

			var cdheader = VisualHelper.GetDataGridColumnHeaders( this );
			var cdh = cdheader.FirstOrDefault( h => string.Compare( h.Column?.Header as string, columntitle ) == 0 );
			if( cdh == null )
				return false;

			var ct = cdh.Template;
			if( ct == null )
				return false;

			var filterctrl = ct.FindName( "PART_Filter", cdh ) as FilterStringCombo;
			if( filterctrl == null )
				return false;

			// The combo's items are replaced by the given values, all checked, and the text is
			// reset so every row passes.
			var valuelist = values.ToList();

			filterctrl.FilterItems.Clear();

			foreach( string val in valuelist )
			{
				filterctrl.FilterItems.Add( new FilterStringCombo.FilterItem { ItemText = val, Checked = true } );
			}

			filterctrl.PartTextBox.Text = filterctrl.TextAll;

			var conv = valueconverter;
			var filter = new Predicate<object>( obj =>
			{
				var v = obj.GetType().GetProperty( member ).GetValue( obj );
				if( null == v )
				{
					// A null member is compared as a single space, like the blank item used for
					// null values on Loaded.
					return EqualsFilter( " ", filterctrl );
				}
				else
				{
					// When the converter's result is not a string, val is null; it then passes
					// only while the text equals TextAll.
					var val = conv != null ? conv.Convert( v, typeof( string ), null, null ) as string : v.ToString();
					return EqualsFilter( val, filterctrl );
				}
			});

			// The new predicate overwrites any earlier one for this column, including the one set
			// on Loaded.
			if( !_filters.ContainsKey( columntitle ) )
				_filters.Add( columntitle, filter );
			else
				_filters[ columntitle ] = filter;


			return true;
		}


		/// <summary>
		/// Items whose text is in values get check and all others get its opposite; with items A,
		/// B, C, values {A} and check false, A is unchecked and B and C are checked.
		/// </summary>
		public bool CheckFilterItems( string columntitle, IEnumerable<string> values, bool check )
		{
			if( !_filterCombosInitialized )
				throw new Exception( "DataGridWithFilterCombos not initialized!" );

			if( values == null )
				throw new ArgumentNullException( nameof( values ), "May not be null!" );

			if( string.IsNullOrEmpty( columntitle ) )
				return false;

			var cdheader = VisualHelper.GetDataGridColumnHeaders( this );
			var cdh = cdheader.FirstOrDefault( h => string.Compare( h.Column?.Header as string, columntitle ) == 0 );
			if( cdh == null )
				return false;

			var ct = cdh.Template;
			if( ct == null )
				return false;

			var filterctrl = ct.FindName( "PART_Filter", cdh ) as FilterStringCombo;
			if( filterctrl == null )
				return false;

			// A set gives fast lookups for the loop below and ignores repeated values.
			var valueset = new SortedSet<string>();
			foreach( string val in values )
				if( !valueset.Contains( val ) )
					valueset.Add( val );

			foreach( var fi in filterctrl.FilterItems )
			{
				fi.Checked = valueset.Contains( fi.ItemText ) ? check : !check ;
			}

			return true;
		}

		private void TextBoxFilter_TextChanged( object sender, TextChangedEventArgs e )
		{
			var tb = sender as TextBox;
			if( tb == null )
				return;

			var cdh = VisualHelper.GetVisualParent<DataGridColumnHeader>( tb );
			if( cdh == null )
				return;

			// The owning grid is read through the non-public DataGridOwner property by reflection.
			var prop = cdh.Column.GetType().GetProperty( "DataGridOwner", BindingFlags.NonPublic | BindingFlags.Instance );

			var cdgo = prop.GetValue( cdh.Column, null );
			var DGo = cdgo as DataGrid;
			if( DGo == null )
				return;

			// Only headers whose content has a stored predicate cause a refilter.
			if( _filters.ContainsKey( cdh.Content as string ) )
			{
				var v = CollectionViewSource.GetDefaultView( DGo.ItemsSource );
				// Assigning Filter makes the view evaluate every row again.
				v.Filter = new Predicate<object>( FilterAll );
			}
		}
	}
}

namespace BrareRio.WPF
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	/// <summary>
	/// to show a selection column  as it is used in the GetOrganizer app
	/// </summary>
	public class DataGridComfortChoiceColumn : DataGridCheckBoxColumn
	{
		/// <summary>
		/// These stay null until the first item is seen and are never reset, even if ItemsSource
		/// changes to another item type.
		/// </summary>
		private MethodInfo _setterMethod;
		private MethodInfo _getterMethod;

		// don't update the header checkbox to avoid unintended row selection
		private bool _doNotUpdateHeaderCheckbox;

		// don't adjust the state of the header checkbox too often as this works for ten elements
		// already - we still see flickering
		private long _timeStampUpdated;

		/// <summary>
		/// constructor to initialize the header and styles and the events for the header checkbox
		/// </summary>
		public DataGridComfortChoiceColumn()
		{
			this.Header = new CheckBox();

			var resDict = PublicResources.ResDictionary;
			this.HeaderStyle = resDict["DataGridCenterColumnHeaderStyle"] as Style;
			this.CellStyle = resDict["DataGridCheckBoxCellStyle"] as Style;
			this.ElementStyle = resDict["DataGridCheckBoxElementStyle"] as Style;
			this.EditingElementStyle = resDict["DataGridCheckBoxElementStyle"] as Style;

			// add the OnHeaderCheckBoxChecked handler after the initialization phase
			(this.Header as CheckBox).Checked += new RoutedEventHandler(this.OnHeaderCheckBox_Checked);
			(this.Header as CheckBox).Unchecked += new RoutedEventHandler(this.OnHeaderCheckBox_Checked);
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (!_doNotUpdateHeaderCheckbox)
				this.HeaderCheckBox_AdjustState();
		}

		/// <summary>
		/// Generate a column-depending editing element.
		/// </summary>
		/// <param name="cell">The cell to edit.</param>
		/// <param name="dataItem">The underlying data source item for the cell.</param>
		/// <returns>The generated element.</returns>
		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			// A cell whose Content is null is being built for the first time. Recycled cells keep
			// their handlers, so wiring them again would fire each handler several times.
			bool creation = cell.Content == null;

			if (creation)
			{
				// the click event must be added before the checkbox is created
				cell.MouseDoubleClick += this.OnCell_MouseDoubleClick;
			}

			FrameworkElement fe = base.GenerateElement(cell, dataItem);

			if (fe is CheckBox checkBox && creation)
			{
				// add event only on first creation - otherwise called too often
				checkBox.Checked += new RoutedEventHandler(this.CheckBox_Checked);
				checkBox.Unchecked += new RoutedEventHandler(this.CheckBox_Checked);

				checkBox.MouseDoubleClick += this.OnCell_MouseDoubleClick;
			}

			return fe;
		}

		private bool InitSetterGetter(Type objType)
		{
			bool ret = false;
			try
			{
				// Only a Binding with a plain property name works. The name is turned into the
				// compiler-generated accessor names, so a dotted path or an indexer path finds no
				// method and the column stays inert.
				string prop = (this.Binding as Binding)?.Path.Path ?? string.Empty;

				ret = !string.IsNullOrEmpty(prop);

				if (ret)
				{
					// more or less all these reflection calls can fail
					string propNameSet = "set_" + prop;
					string propNameGet = "get_" + prop;

					_setterMethod = objType.GetMethod(propNameSet);
					_getterMethod = objType.GetMethod(propNameGet);
				}

				// Both accessors are required even where only one is used, so a read-only or
				// write-only property disables the column.
				ret = (null != _setterMethod) && (null != _getterMethod);
			}
			catch (Exception)
			{
				ret = false;
			}

			return ret;
		}

		private void OnCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (null != this.DataGridOwner)
			{
				// do not react on the setter calls
				_doNotUpdateHeaderCheckbox = true;

				// if one item is selected all the others become unselected
				object selObject = this.DataGridOwner.SelectedItem;
				// ItemsSource being null would throw here, since only the enumerator is checked.
				IEnumerator enumer = this.DataGridOwner.ItemsSource.GetEnumerator();

				if (null != enumer)
				{
					while (enumer.MoveNext())
					{
						// A null item would throw on GetType, because there is no null check
						// before it.
						object itmObject = enumer.Current;
						// The accessors are resolved once from the first item's runtime type and
						// reused for every later item. All items must therefore share that type,
						// or Invoke throws.
						if ((null == _setterMethod) && !InitSetterGetter(itmObject.GetType()))
						{
							// setter could not be retrieved from the data item
							return;
						}
						else if (itmObject.Equals(selObject))
						{
							// used boolean although not checked - to avoid conversions with ToString
							_setterMethod.Invoke(itmObject, new object[] { true });
						}
						else
						{
							// Every other row is cleared, so after a double-click exactly the
							// selected row is checked. If nothing is selected, all rows are
							// cleared.
							_setterMethod.Invoke(itmObject, new object[] { false });
						}
					}
				}

				// now all objects are initialized to the dependency property
				_doNotUpdateHeaderCheckbox = false;
				// The header is recalculated once after the loop instead of once per setter call.
				this.HeaderCheckBox_AdjustState();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles the Checked and Unchecked events of the header checkbox
		/// and transfers its value to all data items.
		/// </summary>
		private void OnHeaderCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// evaluate the new header value and transfer to each data item
			// this generates property updates and will generate a call to
			// this method - the setting procedure must control the recursion

			if (!(sender.Equals(this.Header as CheckBox))
				|| (null == this.DataGridOwner))
			{
				return;
			}

			try
			{
				// do not react on the setter calls
				_doNotUpdateHeaderCheckbox = true;

				// Unchecked also arrives here. IsChecked null (the mixed state) is treated as
				// false, so clicking out of the mixed state clears all rows.
				if (sender is CheckBox chkBox)
				{
					bool value = chkBox.IsChecked ?? false;

					// only values true and false
					chkBox.IsThreeState = false;

					IEnumerator enumer = this.DataGridOwner.ItemsSource.GetEnumerator();

					if (null != enumer)
					{
						while (enumer.MoveNext())
						{
							object itmObject = enumer.Current;
							if ((null == _setterMethod) && !InitSetterGetter(itmObject.GetType()))
							{
								// setter could not be retrieved from the data item
								return;
							}
							else
							{
								_setterMethod.Invoke(itmObject, new object[] { value });
							}
						}
					}
				}

				_doNotUpdateHeaderCheckbox = false;
				// The grid selection is cleared so the selection left over from a double-click
				// does not stay in place after a bulk change.
				this.DataGridOwner.SelectedItems.Clear();
			}
			catch (Exception)
			{
				_doNotUpdateHeaderCheckbox = false;
			}
		}

		/// <summary>
		/// Checks all data items and apply tri-state when not all of them the same value
		/// </summary>
		private void HeaderCheckBox_AdjustState()
		{
			// avoid flickering
			long currentTime = DateTime.Now.Ticks;

			// Updates closer together than 10000 ticks (1 ms) are skipped. A skipped update is not
			// retried, so the header can lag until the next row change.
			if (_doNotUpdateHeaderCheckbox
				|| ((currentTime - _timeStampUpdated) < 10000L))
			{
				return;
			}

			try
			{
				_timeStampUpdated = currentTime;

				if (this.Header is CheckBox header)
				{
					IEnumerator enumer = this.DataGridOwner.ItemsSource.GetEnumerator();

					if (null != enumer)
					{
						int len = 0;
						int cnt = 0;
						while (enumer.MoveNext())
						{
							object itmObject = enumer.Current;

							if ((null == _getterMethod) && !InitSetterGetter(itmObject.GetType()))
							{
								// getter could not be retrieved from the data item
								return;
							}

							// The property must be bool. A nullable bool holding null makes the
							// cast throw, and the exception is swallowed below.
							bool val = (bool)_getterMethod.Invoke(itmObject, null);
							if (val) cnt++;
							len++;
						}

						// With no items, cnt and len are both zero, so the header shows unchecked.
						if (cnt == 0)
						{
							header.IsChecked = false;
							header.IsThreeState = false;
						}
						else if (cnt < len)
						{
							header.IsChecked = null;
							header.IsThreeState = true;
						}
						else
						{
							header.IsChecked = true;
							header.IsThreeState = false;
						}
					}
				}
			}
			catch (Exception)
			{
				// do nothing - code above can fail when sort is performed
			}
		}
	}
}

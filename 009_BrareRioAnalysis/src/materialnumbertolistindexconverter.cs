/*
 * Converts a material number and the pool of "number designation" strings into the position of the
 * matching entry, for a list selection binding. It returns -1 when no entry matches, when the
 * inputs have the wrong shape or when an exception occurs, and it logs the latter two cases. The
 * reverse direction is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.Analysis
{
  public sealed class MaterialNumberToListIndexConverter :
      IMultiValueConverter
  {
    public object Convert(object[] value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // Expects exactly two bound values: a nullable int and a string collection.
        if (value.Length == 2 && value[0] is int?)
        {
          if ((value[0] as int?).HasValue && value[1] is Collection<string>)
          {
            // The trailing space keeps number 1 from matching entries for 12 or 100.
            String id_string = (value[0] as int?).Value.ToString() + " ";
            Collection<string> materialIds = value[1] as Collection<string>;
            int index = 0;

            foreach (String mid in materialIds)
            {
              // Empty entries are logged but still counted, so the positions of later entries stay
              // correct.
              if (String.IsNullOrEmpty(mid))
              {
                Application.Instance.logError("MaterialNumberToListIndexConverter: Empty material item in Collection!");
              }
              else if (mid.StartsWith(id_string))
	            {
                break;
	            }
              index++;
            }

            // Reaching the end without a match means the number is not in the pool; -1 clears the
            // selection.
            if (index == materialIds.Count)
            {
              index = -1;
            }

            return index;
          }
        }

        Application.Instance.logError("MaterialNumberToListIndexConverter: Can't resolve material number!");
      }
      catch (Exception ex)
      {
        Application.Instance.logError($"MaterialNumberToListIndexConverter: Unexspected Exception:\n{ex.Message}");
      }

      return -1;
    }

    public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}

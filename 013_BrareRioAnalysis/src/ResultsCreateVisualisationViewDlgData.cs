/*
 * Holds the state of a dialog for creating a visualisation view: the view name, the reserved
 * names, three choice lists and the selected index in each. Only ViewName and ReservedViewNames
 * raise PropertyChanged; the other properties change silently. The Selected...Name properties turn
 * each index into its list entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Represents all data that can be passed to the view.
    /// </summary>
    public class ResultsCreateVisualisationViewDlgData : INotifyPropertyChanged
    {
        private string _viewName = string.Empty;
        /// <summary>
        /// Starts as an empty array so ReservedViewNames never returns null.
        /// </summary>
        private string[] _reservedViewNames = new string[0];


        public string ViewName
        {
            get { return _viewName; }
            set
            {
                // Strings compare by value, so assigning the same text raises no event.
                if (value == _viewName) return;

                _viewName = value;
                NotifyPropertyChanged();
            }
        }

        public string[] ReservedViewNames
        {
            get { return _reservedViewNames; }
            set
            {
                // Compares by reference, so only re-assigning the same array is skipped.
                if (value == _reservedViewNames) return;

                if (value == null)
                {
                    // Null is stored as an empty array and returns before notifying, so no event
                    // fires in that case.
                    _reservedViewNames = new string[0];
                    return;
                }
                else
                {
                    _reservedViewNames = value;
                }

                NotifyPropertyChanged();
            }
        }

        public List<string> Systems { get; set; }

        public List<string> VisualisationTemplates { get; set; }

        public List<string> ViewTemplates { get; set; }

        /// <summary>
        /// -1 means nothing is selected, and the matching name property then returns "".
        /// </summary>
        public int SelectedSystemIndex { get; set; } = -1;

        public int SelectedVisualisationTemplateIndex { get; set; } = -1;

        public int SelectedViewTemplateIndex { get; set; } = -1;

        public int SelectedViewTemplateSettingOptionIndex { get; set; } = 0;

        /// <summary>
        /// The index is checked at both ends: with 3 systems, index 3 gives "". Systems must be set
        /// once the index is above -1.
        /// </summary>
        public string SelectedSystemName => SelectedSystemIndex > -1 && SelectedSystemIndex < Systems.Count
            ? Systems[SelectedSystemIndex]
            : "";
        public string SelectedVisualisationTemplateName => SelectedVisualisationTemplateIndex > -1 &&
                                                           SelectedVisualisationTemplateIndex < VisualisationTemplates.Count
            ? VisualisationTemplates[SelectedVisualisationTemplateIndex]
            : "";


        public string SelectedViewTemplateName => SelectedViewTemplateIndex > -1 && SelectedViewTemplateIndex < ViewTemplates.Count
            ? ViewTemplates[SelectedViewTemplateIndex]
            : "";

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}

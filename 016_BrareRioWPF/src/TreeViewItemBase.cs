/*
 * Base for the nodes of a bound tree view, holding a name and expanded, selected and has-next
 * flags. Each setter raises PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;

namespace BrareRio.WPF
{
    /// <summary>
    /// An item of a bound tree view: its name, whether it is expanded or selected, and whether a
    /// sibling follows it (for drawing the tree lines). Changes are notified.
    /// </summary>
    [Serializable]
    public abstract class TreeViewItemBase : INotifyPropertyChanged
    {
        private string _name = string.Empty;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _hasNext;

        /// <summary>
        /// The event's backing field is left out of serialization, so subscribers are not carried
        /// along and the event is empty after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name
        {
            get => _name;
            // Only derived classes can rename an item.
            protected set
            {
                // An equal value returns early, so setting the same value raises no notification.
                if (value == _name)
                    return;
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                NotifyPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        public bool HasNext
        {
            get => _hasNext;
            set
            {
                if (value == _hasNext)
                    return;
                _hasNext = value;
                NotifyPropertyChanged(nameof(HasNext));
            }
        }

        /// <summary>
        /// Derived classes call this for their own properties, and nothing is raised when no one
        /// has subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

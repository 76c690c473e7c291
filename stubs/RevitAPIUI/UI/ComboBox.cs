// Stand-in for the Revit API (Autodesk.Revit.UI.ComboBox): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>A ribbon combo box: its members and the current one.</summary>
    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> m_items = new List<ComboBoxMember>();
        private ComboBoxMember m_current;

        public ComboBox(string name)
            : base(name)
        {
        }

        /// <summary>The session whose ribbon holds the box; the change events carry it.</summary>
        public UIApplication Application { get; set; }

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            var member = (ComboBoxMember)memberData.CreateItem();
            m_items.Add(member);
            if (m_current == null)
                m_current = member;
            return member;
        }

        public IList<ComboBoxMember> GetItems() => new List<ComboBoxMember>(m_items);

        /// <summary>Setting another member raises CurrentChanged.</summary>
        public ComboBoxMember Current
        {
            get => m_current;
            set
            {
                if (value == m_current)
                    return;
                ComboBoxMember old = m_current;
                m_current = value;
                CurrentChanged?.Invoke(this, new Events.ComboBoxCurrentChangedEventArgs(Application, old, value));
            }
        }

        public event EventHandler<Events.ComboBoxCurrentChangedEventArgs> CurrentChanged;

        public event EventHandler<Events.ComboBoxDropDownOpenedEventArgs> DropDownOpened;

    }
}

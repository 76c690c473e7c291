// Stand-in for the Revit API (Autodesk.Revit.UI.RibbonPanel): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>A ribbon panel: keeps the items added to it.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> m_items = new List<RibbonItem>();

        public RibbonPanel(string tabName, string name)
        {
            TabName = tabName;
            Name = name;
            Title = name;
        }

        /// <summary>The tab the panel sits on.</summary>
        public string TabName { get; }

        public string Name { get; set; }

        public string Title { get; set; }

        /// <summary>The session whose ribbon holds the panel; its combo boxes report it in their events.</summary>
        internal UIApplication Owner { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        /// <summary>Makes the item the data describes; a second item of the same name is refused.</summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("itemData");
            if (m_items.Exists(i => i.Name == itemData.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + itemData.Name + " is already in the panel " + Name + ".");
            RibbonItem item = itemData.CreateItem();
            if (item is ComboBox combo)
                combo.Application = Owner;
            m_items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => new List<RibbonItem>(m_items);
    }
}

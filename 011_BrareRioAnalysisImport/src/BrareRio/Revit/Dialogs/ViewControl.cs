using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// The preview of the elements an import writes to: lists them by name.
    /// </summary>
    public class ViewControl : UserControl
    {
        public void drawGeometry(IEnumerable<Element> elements)
        {
            var list = new ListBox();
            foreach (Element e in elements)
                list.Items.Add(e.Name);
            Content = list;
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Level): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A storey level of the model at its elevation (feet).</summary>
    public class Level : Element
    {
        public double Elevation { get; set; }

        public double ProjectElevation => Elevation;

        public static Level Create(Document document, double elevation)
        {
            var level = new Level { Elevation = elevation };
            document.AddElement(level);
            level.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Levels);
            return level;
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Color): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        private bool m_invalid;

        public bool IsValid => !m_invalid;

        /// <summary>A colour that stands for "no colour".</summary>
        public static Color InvalidColorValue => new Color(0, 0, 0) { m_invalid = true };
    }
}

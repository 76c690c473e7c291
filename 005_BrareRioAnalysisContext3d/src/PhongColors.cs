/*
 * Holds the Phong lighting colours for a render primitive, starting from a fixed default set. When
 * a colour is given, the ambient, diffuse and specular colours are derived from it instead.
 * Duplicate returns a copy with its own Color objects, so the copy can be edited without touching
 * the source.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using DB = Autodesk.Revit.DB;

namespace BrareRio.Analysis.Context3d
{
    public enum BuildInFonts
    {
        Arial,
        ComicSansMs
    }
    
    public class PhongColors
    {
        public Color Ambient { get; set; }
        public Color Diffuse { get; set; }
        public Color Specular { get; set; }
        public Color Emissive { get; set; }
        public double Glossiness { get; set; }
        public double Transparency { get; set; }

        /// <summary>
        /// Transparency counts as present only when it differs from zero by more than 1e-6.
        /// </summary>
        public bool HasTransparency => Math.Abs(Transparency) > 0.000001;
        public PhongColors()
        {
            setDefault1();
        }

        /// <summary>
        /// For a null or invalid colour, only the transparency changes and the defaults stay.
        /// Otherwise ambient is each channel times 0.8, truncated, and specular is each channel
        /// times 1.5, capped at 255. For example, (200, 100, 40) gives ambient (160, 80, 32) and
        /// specular (255, 150, 60).
        /// </summary>
        public PhongColors(DB.Color color, double transparency = 0.0)
        {
            setDefault1();

            Transparency = transparency;

            if (color != null && color.IsValid)
            {
                double redGreenReductionFactor = 0.8; 

                int redAmb = (int)(color.Red * redGreenReductionFactor);
                int greenAmb = (int)(color.Green * redGreenReductionFactor);
                int blueAmb = (int)(color.Blue * redGreenReductionFactor);

                if (redAmb < 0) { redAmb = 0; }
                if (greenAmb < 0) { greenAmb = 0; }
                if (blueAmb < 0) { blueAmb = 255; }

                double brightenFactor = 1.5;
                int redSpec = (int)(color.Red * brightenFactor);
                int greenSpec = (int)(color.Green * brightenFactor);
                int blueSpec = (int)(color.Blue * brightenFactor);

                if (redSpec > 255) { redSpec = 255; }
                if (greenSpec > 255) { greenSpec = 255; }
                if (blueSpec > 255) { blueSpec = 255; }

                Ambient = new Color((byte)redAmb, (byte)greenAmb, (byte)blueAmb);
                // The given Color object itself is stored as the diffuse colour; it is not copied.
                Diffuse = color;
                Specular = new Color((byte)redSpec, (byte)greenSpec, (byte)blueSpec);
            }

        }

        private void setDefault1()
        {
            Ambient = new DB.Color(50, 50, 50);
            Diffuse = new DB.Color(200, 20, 150);
            Specular = new DB.Color(255, 200, 240);
            Emissive = new DB.Color(10, 10, 10);
            Glossiness = 0.7;
            Transparency = 0.0;
        }

        #region methods
        public PhongColors Duplicate()
        {
            // Every Color is rebuilt from its channels, so the copy shares no Color object with
            // this instance.
            PhongColors duplicate = new PhongColors()
            {
                Ambient = new DB.Color(Ambient.Red, Ambient.Green, Ambient.Blue),
                Diffuse = new DB.Color(Diffuse.Red, Diffuse.Green, Diffuse.Blue),
                Specular = new DB.Color(Specular.Red, Specular.Green, Specular.Blue),
                Emissive= new DB.Color(Emissive.Red, Emissive.Green, Emissive.Blue),
                Glossiness = Glossiness,
                Transparency = Transparency
            };
            return duplicate;
        }
        #endregion
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.EffectInstance): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>Keeps the material values set on it.</summary>
    public class EffectInstance : IDisposable
    {
        public EffectInstance(VertexFormatBits bits)
        {
            Bits = bits;
        }

        public VertexFormatBits Bits { get; }
        public Color Color { get; private set; }
        public Color AmbientColor { get; private set; }
        public Color DiffuseColor { get; private set; }
        public Color SpecularColor { get; private set; }
        public Color EmissiveColor { get; private set; }
        public double Glossiness { get; private set; }
        public double Transparency { get; private set; }

        public void SetColor(Color color) => Color = color;
        public void SetAmbientColor(Color color) => AmbientColor = color;
        public void SetDiffuseColor(Color color) => DiffuseColor = color;
        public void SetSpecularColor(Color color) => SpecularColor = color;
        public void SetEmissiveColor(Color color) => EmissiveColor = color;
        public void SetGlossiness(double glossiness) => Glossiness = glossiness;
        public void SetTransparency(double transparency) => Transparency = transparency;

        /// <summary>
        /// Releases nothing in this stub, unlike Revit, where Dispose frees the native effect
        /// object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

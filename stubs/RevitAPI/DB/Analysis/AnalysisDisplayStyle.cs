// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyle): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>A named way to show analysis results, kept as an element of the document.</summary>
  public class AnalysisDisplayStyle : Element
  {
    public AnalysisDisplayColorSettings ColorSettings { get; private set; }
    public AnalysisDisplayLegendSettings LegendSettings { get; private set; }
    public object DisplaySettings { get; private set; }

    /// <summary>
    /// Returns the stored object, so edits to it change the style at once; Revit returns a copy
    /// that applies only through the Set call.
    /// </summary>
    public AnalysisDisplayColorSettings GetColorSettings() => ColorSettings;
    /// <summary>
    /// None of the Set methods here check for an open transaction, unlike Revit, where changing an
    /// element outside one throws.
    /// </summary>
    public void SetColorSettings(AnalysisDisplayColorSettings settings) => ColorSettings = settings;
    public AnalysisDisplayLegendSettings GetLegendSettings() => LegendSettings;

    public bool HasColoredSurfaceSettings() => DisplaySettings is AnalysisDisplayColoredSurfaceSettings;
    public bool HasDiagramSettings() => DisplaySettings is AnalysisDisplayDiagramSettings;
    public bool HasVectorSettings() => DisplaySettings is AnalysisDisplayVectorSettings;
    public void SetColoredSurfaceSettings(AnalysisDisplayColoredSurfaceSettings settings) => DisplaySettings = settings;
    public void SetDiagramSettings(AnalysisDisplayDiagramSettings settings) => DisplaySettings = settings;
    public void SetVectorSettings(AnalysisDisplayVectorSettings settings) => DisplaySettings = settings;
    public void SetLegendSettings(AnalysisDisplayLegendSettings settings) => LegendSettings = settings;

    /// <summary>The id of the style of that name, or InvalidElementId.</summary>
    public static ElementId FindByName(Document document, string name) =>
      document.Elements.OfType<AnalysisDisplayStyle>().FirstOrDefault(s => s.Name == name)?.Id ?? ElementId.InvalidElementId;

    private static AnalysisDisplayStyle create(Document document, string name, object displaySettings, AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings)
    {
      document.CheckModifiable();
      if (FindByName(document, name) != ElementId.InvalidElementId)
        throw new Autodesk.Revit.Exceptions.ArgumentException("A display style named " + name + " already exists.");
      var style = new AnalysisDisplayStyle { Name = name, DisplaySettings = displaySettings, ColorSettings = colorSettings, LegendSettings = legendSettings };
      document.AddElement(style);
      return style;
    }

    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings, AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings) => create(document, name, coloredSurfaceSettings, colorSettings, legendSettings);
    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayDiagramSettings diagramSettings, AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings) => create(document, name, diagramSettings, colorSettings, legendSettings);
    /// <summary>
    /// A style made with marker settings answers false to all three Has checks.
    /// </summary>
    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayMarkersAndTextSettings markerSettings, AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings) => create(document, name, markerSettings, colorSettings, legendSettings);
    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayVectorSettings vectorSettings, AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings) => create(document, name, vectorSettings, colorSettings, legendSettings);
  }
}

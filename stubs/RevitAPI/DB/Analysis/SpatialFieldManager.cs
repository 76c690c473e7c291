// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.SpatialFieldManager): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>
  /// The analysis results shown in one view: registered result schemas and primitives (faces,
  /// curves, points) carrying values at domain points. One manager per view, kept with the view.
  /// </summary>
  public class SpatialFieldManager : Element
  {
    /// <summary>
    /// Keeps one manager per view in a static table; a second CreateSpatialFieldManager for a view
    /// replaces its entry, where Revit throws because the view already has a manager.
    /// </summary>
    private static readonly Dictionary<View, SpatialFieldManager> s_managers = new Dictionary<View, SpatialFieldManager>();
    private readonly List<AnalysisResultSchema> m_results = new List<AnalysisResultSchema>();
    private readonly Dictionary<int, object> m_primitives = new Dictionary<int, object>();
    private readonly Dictionary<int, KeyValuePair<FieldDomainPoints, FieldValues>> m_values = new Dictionary<int, KeyValuePair<FieldDomainPoints, FieldValues>>();
    private int m_nextPrimitive;

    private SpatialFieldManager(View view, int numberOfMeasurements)
    {
      OwnerViewId = view.Id;
      NumberOfMeasurements = numberOfMeasurements;
      m_names = Enumerable.Range(1, numberOfMeasurements).Select(i => "Measurement " + i).ToList();
    }

    public ElementId OwnerViewId { get; }
    public int NumberOfMeasurements { get; }
    private IList<string> m_names;

    public static SpatialFieldManager GetSpatialFieldManager(View view) => s_managers.TryGetValue(view, out SpatialFieldManager m) && m.Document?.GetElement(m.Id) == m ? m : null;

    public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
    {
      if (numberOfMeasurements < 1)
        throw new Autodesk.Revit.Exceptions.ArgumentException("At least one measurement is needed.");
      var manager = new SpatialFieldManager(view, numberOfMeasurements);
      view.Document.AddElement(manager);
      s_managers[view] = manager;
      return manager;
    }

    public void SetMeasurementNames(IList<string> names)
    {
      if (names.Count != NumberOfMeasurements)
        throw new Autodesk.Revit.Exceptions.ArgumentException("One name per measurement is needed.");
      m_names = names.ToList();
    }

    public int RegisterResult(AnalysisResultSchema resultSchema)
    {
      // Schema names are not checked for uniqueness here, unlike Revit, which rejects a name
      // already registered.
      m_results.Add(resultSchema);
      return m_results.Count - 1;
    }

    public IList<int> GetRegisteredResults() => Enumerable.Range(0, m_results.Count).ToList();
    public AnalysisResultSchema GetResultSchema(int idx) => m_results[idx];
    public void SetResultSchema(int idx, AnalysisResultSchema resultSchema) => m_results[idx] = resultSchema;

    private int addPrimitive(object primitive)
    {
      int index = m_nextPrimitive++;
      m_primitives[index] = primitive;
      return index;
    }

    /// <summary>
    /// The transform is ignored in this stub; Revit places the face by it.
    /// </summary>
    public int AddSpatialFieldPrimitive(Face face, Transform trf) => addPrimitive(face);
    public int AddSpatialFieldPrimitive(Reference reference) => addPrimitive(reference);
    public int AddSpatialFieldPrimitive(Reference reference, SpatialFieldPrimitiveHideMode hideMode) => addPrimitive(reference);
    /// <summary>
    /// The transform is ignored here; Revit places the curve by it.
    /// </summary>
    public int AddSpatialFieldPrimitive(Curve curve, Transform trf) => addPrimitive(curve);
    public int AddSpatialFieldPrimitive() => addPrimitive(null);

    /// <summary>Stores the values of the result at the domain points of the primitive.</summary>
    public void UpdateSpatialFieldPrimitive(int idx, FieldDomainPoints fieldDomainPoints, FieldValues fieldValues, int resultIndex)
    {
      if (!m_primitives.ContainsKey(idx))
        throw new Autodesk.Revit.Exceptions.ArgumentException("No primitive " + idx + ".");
      if (resultIndex < 0 || resultIndex >= m_results.Count)
        throw new Autodesk.Revit.Exceptions.ArgumentException("No result " + resultIndex + ".");
      if (fieldDomainPoints.Count != fieldValues.Values.Count || fieldValues.Values.Any(v => v.Values.Count != NumberOfMeasurements))
        throw new Autodesk.Revit.Exceptions.ArgumentException("The values do not fit the domain points and measurements.");
      m_values[idx] = new KeyValuePair<FieldDomainPoints, FieldValues>(fieldDomainPoints, fieldValues);
    }

    public void Clear()
    {
      m_primitives.Clear();
      m_values.Clear();
    }

    public bool ResultsVisibleInView { get; set; }

    public bool LegendShowConfigurationName { get; set; } = true;
    public bool LegendShowDescription { get; set; } = true;

  }
}

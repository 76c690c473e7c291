/*
 * Extension and static helpers for finding, reading and writing Revit element parameters by
 * built-in id, by name, or by a SharedParameter identifier resolved to a GUID. Lookups of every
 * kind end in the typed readParameter(Parameter, out T) overloads. These check for null and
 * storage type, and report failure through their bool result while leaving a default in the out
 * value. Most writes go through setParameter(Element, Parameter, Object), which reads the current
 * value first and calls setParameterValue only when the value differs. setParameterValue then
 * casts the boxed value to the parameter's storage type. The class also holds document-level
 * lookups over parameter bindings and SharedParameterElement instances, a level resolver and a
 * known-color name lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;


namespace BrareRio.DBUtils
{
  public static class Parameters
  {
    public static Boolean hasParameter(this Element elem, BuiltInParameter param)
    {
      if (elem == null)
        return false;

      return (null != elem.get_Parameter(param));
    }


    public static Boolean hasParameter(this Element elem, String paramName)
    {
      if (elem == null)
        return false;

      return (null != elem.LookupParameter(paramName));
    }


    /// <summary>
    /// Matches by exact, case-sensitive definition name among the parameters bound in the document,
    /// and stops at the first hit.
    /// </summary>
    public static Boolean hasParameter(Document doc, String name)
    {
      Boolean hasParameter = false;
      DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
      while (it.MoveNext())
      {
        Definition definition = it.Key;
        if (definition.Name.Equals(name))
        {
          hasParameter = true;
          break;
        }
      }

      return hasParameter;
    }


    public static Boolean hasParameter(Document doc, SharedParameter.Parameter param)
    {
      SharedParameter sp = new SharedParameter(doc, param);
      return sp.exists();
    }


    /// <summary>
    /// Compares category ids. A null element or an element whose Category is null throws
    /// NullReferenceException here.
    /// </summary>
    public static Boolean hasCategory(Element elem, BuiltInCategory cat, Document doc)
    {
      return (elem.Category.Id == doc.Settings.Categories[cat].Id);
    }


    public static Parameter getParameterByName(Element elem, String name)
    {
      return elem.LookupParameter(name);
    }


    /// <summary>
    /// Finds a concrete Parameter for a shared parameter. It scans the document's bindings for a
    /// definition with the same name, then walks the elements of each bound category until one
    /// carries the parameter, and returns that first match. The cost grows with the number of
    /// elements in the bound categories.
    /// </summary>
    public static Parameter getParameterForSharedParameter(SharedParameter sp)
    {
      if (sp == null)
        throw new ArgumentNullException("sp");

      Definition spDef = sp.getExternalDefinition();
      if (spDef == null)
        return null;

      Document doc = sp.getDocument();
      DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
      while (it.MoveNext())
      {
        // Bindings that are not ElementBinding yield null here and are skipped.
        ElementBinding binding = it.Current as ElementBinding;
        Definition def = it.Key;

        if (binding != null && def != null && def.Name.Equals(spDef.Name))
        {
          foreach (Category bindingCategory in binding.Categories)
          {
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            foreach (Element elem in coll.OfCategoryId(bindingCategory.Id))
            {
              Parameter param = sp.getElementParameter(elem);
              if (param != null && param.Definition != null)
              {
                return param;
              }
            }
          }
        }
      }

      return null;
    }


    /// <summary>
    /// Returns a boxed Double, Int32, String (which may be null) or ElementId, matching the storage
    /// type. Any other storage type asserts and yields null.
    /// </summary>
    public static Object getParameterValue(Parameter param)
    {
      switch (param.StorageType)
      {
        case StorageType.Double:
          return param.AsDouble();

        case StorageType.Integer:
          return param.AsInteger();

        case StorageType.String:
          return param.AsString();

        case StorageType.ElementId:
          return param.AsElementId();

        default:
          Debug.rvt_assert(false);
          return null;
      }
    }


    /// <summary>
    /// The value must already be boxed as the exact target type, because an unbox cast does not
    /// convert. For example, a boxed Int32 5 passed for a Double parameter throws
    /// InvalidCastException.
    /// </summary>
    public static void setParameterValue(Parameter param, Object value)
    {
      switch (param.StorageType)
      {
        case StorageType.Double:
          param.Set((Double)value);
          break;

        case StorageType.Integer:
          param.Set((Int32)value);
          break;

        case StorageType.String:
          param.Set((String)value);
          break;

        case StorageType.ElementId:
          param.Set((ElementId)value);
          break;

        default:
          Debug.rvt_assert(false);
          break;
      }
    }


    /// <summary>
    /// Uses the same casting rule, but records an override on the rebar container's parameter
    /// manager instead of setting the parameter directly.
    /// </summary>
    public static void setParameterValueOnContainer(RebarContainerParameterManager pMgr, StorageType storageType, ElementId paramId, Object value)
    {
      switch (storageType)
      {
        case StorageType.Double:
          pMgr.AddOverride(paramId, (Double)value);
          break;

        case StorageType.Integer:
          pMgr.AddOverride(paramId, (Int32)value);
          break;

        case StorageType.String:
          pMgr.AddOverride(paramId, (String)value);
          break;

        case StorageType.ElementId:
          pMgr.AddOverride(paramId, (ElementId)value);
          break;

        default:
          Debug.rvt_assert(false);
          break;
      }
    }


    public static Boolean readParameter(Parameter parameter, out Int32 value)
    {
      // Each reader sets the out value to a default first, so on false the caller gets 0, "",
      // false or InvalidElementId.
      value = 0;
      if (parameter == null)
        return false;

      // The Int32 and Boolean readers reject parameters without a value. The Double reader has no
      // HasValue check and returns whatever AsDouble gives for an unset parameter.
      if (!parameter.HasValue)
        return false;

      if (parameter.StorageType != StorageType.Integer)
        return false;

      value = parameter.AsInteger();
      return true;
    }


    public static Boolean readParameter(Parameter parameter, out Double value)
    {
      value = 0;
      if (parameter == null)
        return false;

      if (parameter.StorageType != StorageType.Double)
        return false;

      value = parameter.AsDouble();
      return true;
    }


    public static Boolean readParameter(Parameter parameter, out String value)
    {
      value = "";
      if (parameter == null)
        return false;

      if (parameter.StorageType != StorageType.String)
        return false;

      // A string parameter whose text is null is reported as unread, and value stays "".
      if (parameter.AsString() == null)
        return false;

      value = parameter.AsString();
      return true;
    }


    /// <summary>
    /// Yes/no parameters are stored as integers, and any nonzero integer reads as true. For
    /// example, 1 and -1 give true, and 0 gives false.
    /// </summary>
    public static Boolean readParameter(Parameter parameter, out Boolean value)
    {
      value = false;
      if (parameter == null)
        return false;

      if (parameter.StorageType != StorageType.Integer)
        return false;

      if (!parameter.HasValue)
        return false;

      int intVal = parameter.AsInteger();
      value = (intVal != 0);
      return true;
    }


    public static Boolean readParameter(Parameter parameter, out ElementId value)
    {
      value = ElementId.InvalidElementId;
      if (parameter == null)
        return false;

      if (parameter.StorageType != StorageType.ElementId)
        return false;

      if (parameter.AsElementId() == null)
        return false;

      value = parameter.AsElementId();
      return true;
    }


    /// <summary>
    /// In the built-in overloads, a missing parameter reaches the typed reader as null and returns
    /// false.
    /// </summary>
    public static Boolean readParameter(this Element elem, BuiltInParameter param, out Boolean value)
    {
      value = false;
      if (elem == null)
        return false;

      Parameter parameter = elem.get_Parameter(param);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, BuiltInParameter param, out Double value)
    {
      value = 0;
      if (elem == null)
        return false;

      Parameter parameter = elem.get_Parameter(param);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, BuiltInParameter param, out String value)
    {
      value = "";
      if (elem == null)
        return false;

      Parameter parameter = elem.get_Parameter(param);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, BuiltInParameter param, out ElementId value)
    {
      value = ElementId.InvalidElementId;
      if (elem == null)
        return false;

      Parameter parameter = elem.get_Parameter(param);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, BuiltInParameter param, out Int32 value)
    {
      value = 0;
      if (elem == null)
        return false;

      Parameter parameter = elem.get_Parameter(param);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, String parameterName, out Boolean value)
    {
      value = false;
      if (elem == null)
        return false;

      // Name lookups go through LookupParameter, so the first parameter Revit finds with that name
      // is used.
      Parameter parameter = getParameterByName(elem, parameterName);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, String parameterName, out String value)
    {
      value = "";
      if (elem == null)
        return false;

      Parameter parameter = getParameterByName(elem, parameterName);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, String parameterName, out Int32 value)
    {
      value = 0;
      if (elem == null)
        return false;

      Parameter parameter = getParameterByName(elem, parameterName);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, String parameterName, out Double value)
    {
      value = 0;
      if (elem == null)
        return false;

      Parameter parameter = getParameterByName(elem, parameterName);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(this Element elem, String parameterName, out ElementId value)
    {
      value = ElementId.InvalidElementId;
      if (elem == null)
        return false;

      Parameter parameter = getParameterByName(elem, parameterName);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(Element elem, SharedParameter.Parameter param, out ElementId value)
    {
      // The shared-parameter overloads resolve the enum to a GUID and look up by GUID. Unlike the
      // overloads above, they do not check elem for null.
      Guid paramId = SharedParameter.getParameterGUID(param);
      Parameter parameter = elem.get_Parameter(paramId);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(Element elem, SharedParameter.Parameter param, out String value)
    {
      Guid paramId = SharedParameter.getParameterGUID(param);
      Parameter parameter = elem.get_Parameter(paramId);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(Element elem, SharedParameter.Parameter param, out Int32 value)
    {
      Guid paramId = SharedParameter.getParameterGUID(param);
      Parameter parameter = elem.get_Parameter(paramId);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(Element elem, SharedParameter.Parameter param, out Double value)
    {
      Guid paramId = SharedParameter.getParameterGUID(param);
      Parameter parameter = elem.get_Parameter(paramId);
      return readParameter(parameter, out value);
    }


    public static Boolean readParameter(Element elem, SharedParameter.Parameter param, out Boolean value)
    {
      Guid paramId = SharedParameter.getParameterGUID(param);
      Parameter parameter = elem.get_Parameter(paramId);
      return readParameter(parameter, out value);
    }


    public static Boolean setParameter(Element elem, String name, Object newValue)
    {
      // A null newValue returns false before any lookup.
      if (newValue == null)
        return false;

      Parameter param = getParameterByName(elem, name);
      return setParameter(elem, param, newValue);
    }


    /// <summary>
    /// Returns true whenever the parameter exists and is writable, including when nothing changed.
    /// The result of Set itself is not passed back.
    /// </summary>
    public static Boolean setParameter(Element elem, Parameter param, Object newValue)
    {
      if (param == null || param.IsReadOnly)
        return false;

      // The current value is read first so that an equal value causes no Set call.
      Object currentValue = getParameterValue(param);
      if (param.StorageType == StorageType.Integer)
      {
        if (currentValue == null || (Int32)currentValue != (Int32)newValue)
          setParameterValue(param, newValue);
      }
      else if (param.StorageType == StorageType.Double)
      {
        // Doubles are compared in Revit internal units within 1e-06. For example, 2.0000005
        // against 2.0 counts as equal and is not written.
        if (currentValue == null || !BrareRio.Utils.Math.isAlmostEqualTo((Double)currentValue, (Double)newValue, 1e-06))
          setParameterValue(param, newValue);
      }
      else if (param.StorageType == StorageType.String)
      {
        // Strings are compared through CompareTo on their ToString forms. A null current string is
        // always overwritten.
        if (currentValue == null || currentValue.ToString().CompareTo(newValue.ToString()) != 0)
          setParameterValue(param, newValue);
      }
      else if (param.StorageType == StorageType.ElementId)
      {
        // ElementIds are compared by IntegerValue, so two separate objects for the same id count
        // as equal.
        if (currentValue == null || 
              (currentValue as ElementId).IntegerValue != (newValue as ElementId).IntegerValue)
        {
          setParameterValue(param, newValue);
        }
      }

      return true;
    }


    public static Boolean setParameter(Element elem, SharedParameter.Parameter sharedParam, Object newValue)
    {
      // Resolves the parameter through a SharedParameter helper for the element's own document.
      // Returns false when the element does not carry it.
      SharedParameter sharedParamHelper = new SharedParameter(elem.Document, sharedParam);
      Parameter param = sharedParamHelper.getElementParameter(elem);
      if (param == null)
        return false;

      return setParameter(elem, param, newValue);
    }


    public static Boolean setParameter(Element elem, BuiltInParameter paramId, Object newValue)
    {
      Parameter param = elem.get_Parameter(paramId);
      return setParameter(elem, param, newValue);
    }


    /// <summary>
    /// C# overload resolution picks this overload over the Object one for ElementId arguments. It
    /// returns Set's result when a change is written, true when the id is already equal, and false
    /// when the parameter is missing or read-only.
    /// </summary>
    public static Boolean setParameter(Element elem, BuiltInParameter paramId, ElementId newValue)
    {
      Parameter param = elem.get_Parameter(paramId);
      if (param != null && !param.IsReadOnly)
      {
        ElementId currentValue = param.AsElementId();
        if (currentValue.IntegerValue != newValue.IntegerValue)
          return param.Set(newValue);

        return true;
      }

      return false;
    }


    public static ElementId determineElementLevel(Element elem)
    {
      if (elem == null)
        throw new ArgumentNullException();

      // Revit API established direct link from Element to Level.
      ElementId levelId = elem.LevelId;
      // Uses Element.LevelId when it is valid, and otherwise falls back to FAMILY_LEVEL_PARAM.
      if (levelId != ElementId.InvalidElementId)
        return levelId;

      // Revit API failed to provide link.
      // Brute force by taking ElementId from parameter.
      ElementId id = ElementId.InvalidElementId;
      // If this read fails, id stays InvalidElementId and that is returned.
      Parameters.readParameter(elem, BuiltInParameter.FAMILY_LEVEL_PARAM, out id);
      return id;
    }


    public static Boolean getColorName(Int32 r, Int32 g, Int32 b, out String colorName)
    {
      colorName = "";

      // FromArgb(r, g, b) uses alpha 255 and throws ArgumentException for any component outside
      // 0..255.
      int argb = System.Drawing.Color.FromArgb(r, g, b).ToArgb();

      Array arr = Enum.GetValues(typeof(System.Drawing.KnownColor));
      // The first non-system known color with the same ARGB in enum order wins. For example,
      // 0,255,255 matches both Aqua and Cyan, and Aqua comes first.
      foreach (var item in arr)
      {
        System.Drawing.Color c = System.Drawing.Color.FromKnownColor((System.Drawing.KnownColor)item);

        if ((argb == c.ToArgb()) && !c.IsSystemColor)
        {
          colorName = c.Name;
          return true;
        }
      }

      return false;
    }


    public static SharedParameterElement getParameterElement(Document doc, SharedParameter.Parameter id)
    {
      Guid guid = SharedParameter.getParameterGUID(id);
      if (guid == Guid.Empty)
        return null;

      // Scans every SharedParameterElement in the document and returns the first whose GUID
      // matches, or null if none does.
      FilteredElementCollector coll = new FilteredElementCollector(doc);
      foreach (Element elem in coll.OfClass(typeof(SharedParameterElement)))
      {
        if (elem != null && elem is SharedParameterElement)
        {
          SharedParameterElement sharedParams = elem as SharedParameterElement;
          if (sharedParams.GuidValue == guid)
            return sharedParams;
        }
      }

      return null;
    }


    public static SharedParameterElement GetParameterElement(Document doc, String name)
    {
      FilteredElementCollector coll = new FilteredElementCollector(doc);
      IList<Element> shparElements = coll.OfClass(typeof(SharedParameterElement)).ToElements();
      // Names are compared with ordinal ==. If several elements share a name, the first in
      // collector order is returned.
      return shparElements.OfType<SharedParameterElement>().FirstOrDefault(o => o.Name == name);
    }
  }
}

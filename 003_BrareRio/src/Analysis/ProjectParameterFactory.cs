/*
 * Adds the add-in's shared parameters to a Revit project so that elements of chosen categories
 * carry them as instance parameters. Each method wraps one parameter key in a SharedParameter,
 * asks exists(), and binds it only when it is absent, so calling a method again leaves the project
 * as it is. The methods share no state and need no call order; each takes only the document. They
 * differ in which categories receive the binding and under which parameter group it is shown.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
  public static class ProjectParameterFactory
  {
    /// <summary>
    /// Binds the primary group parameter to eight categories under identity data: the six used by
    /// the eccentricity, title and mesh density parameters, plus trusses and analytical members,
    /// which no other method in the class includes.
    /// </summary>
    public static void CreatePrimaryGroupParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.PrimaryGroup);
            // An existing binding ends the method before any category set is built, so a parameter
            // already in the project keeps its categories and group unchanged.
            if (spHost.exists() == true)
                return;
            // Every category inserted into this set gets the parameter through the single
            // addForInstances call at the end.
            CategorySet catset = doc.Application.Create.NewCategorySet();
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralColumns));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralTruss));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFoundation));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Walls));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Floors));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFraming));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralStiffener));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_AnalyticalMember));
            spHost.addForInstances(catset, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    /// <summary>
    /// Puts the level parameter on Level elements only, shown in the constraints group rather than
    /// identity data.
    /// </summary>
    public static void CreateBrarerioLevelParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.Level);
            if (spHost.exists() == true)
                return;
            // This overload takes one built-in category instead of a set, so no CategorySet is
            // built here.
            spHost.addForInstances(BuiltInCategory.OST_Levels, BuiltInParameterGroup.PG_CONSTRAINTS);
    }

    /// <summary>
    /// Binds the load distribution area parameter to area loads alone.
    /// </summary>
    public static void CreateLARParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.LoadDistributionArea);
            if (spHost.exists() == true)
                return;
            spHost.addForInstances(BuiltInCategory.OST_AreaLoads, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    /// <summary>
    /// Uses the same six categories as CreateElementTitleParameter and CreateMeshDensityParameter;
    /// each method builds its own set, so changing one list does not change the others.
    /// </summary>
    public static void CreateExcentricityParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.UseExcentricity);
            if (spHost.exists() == true)
                return;
            CategorySet catset = doc.Application.Create.NewCategorySet();
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralColumns));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFoundation));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Walls));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Floors));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFraming));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralStiffener));
            spHost.addForInstances(catset, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    /// <summary>
    /// Effective width is bound to structural framing only.
    /// </summary>
    public static void CreateEffectiveWidthParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.EffectiveWidth);
            if (spHost.exists() == true)
                return;
            spHost.addForInstances(BuiltInCategory.OST_StructuralFraming, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    public static void CreateElementTitleParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.ElementName);
            if (spHost.exists() == true)
                return;
            CategorySet catset = doc.Application.Create.NewCategorySet();
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralColumns));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFoundation));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Walls));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Floors));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFraming));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralStiffener));
            spHost.addForInstances(catset, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    public static void CreateMeshDensityParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_MeshDensity);
            if (spHost.exists() == true)
                return;
            CategorySet catset = doc.Application.Create.NewCategorySet();
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralColumns));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFoundation));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Walls));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Floors));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFraming));
            catset.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralStiffener));
            spHost.addForInstances(catset, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    /// <summary>
    /// The soil profile parameter goes on structural foundations only.
    /// </summary>
    public static void CreateSoilProfileParameter(Document doc)
    {
            SharedParameter spHost = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SoilProfile);
            if (spHost.exists() == true)
                return;
            spHost.addForInstances(BuiltInCategory.OST_StructuralFoundation, BuiltInParameterGroup.PG_IDENTITY_DATA);
    }

    /// <summary>
    /// Binds two parameters to assemblies and checks each one separately, so if the subsystem name
    /// already exists, the load take-down flag can still be added.
    /// </summary>
    public static void CreateSubsystemPropertiesParameter(Document doc)
    {
            SharedParameter spSubsystemName = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemName);
            if (spSubsystemName.exists() == false)
            {
                spSubsystemName.addForInstances(BuiltInCategory.OST_Assemblies, BuiltInParameterGroup.PG_IDENTITY_DATA);
            }
            SharedParameter spUseForLoadTakeDown = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_UseForLoadTakeDown);
            if (spUseForLoadTakeDown.exists() == false)
            {
                spUseForLoadTakeDown.addForInstances(BuiltInCategory.OST_Assemblies, BuiltInParameterGroup.PG_IDENTITY_DATA);
            }
    }

    /// <summary>
    /// The design group is shown in the structural group and is bound only to columns, floors and
    /// framing.
    /// </summary>
    public static void CreateDesignGroupParameter(Document doc)
    {
        SharedParameter sharedParameter = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_DesignGroup);
        if (sharedParameter.exists() == true)
        {
            return;
        }
        CategorySet categorySet = doc.Application.Create.NewCategorySet();
        categorySet.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralColumns));
        categorySet.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_Floors));
        categorySet.Insert(doc.getCategoryForBuiltIn(BuiltInCategory.OST_StructuralFraming));
        sharedParameter.addForInstances(categorySet, BuiltInParameterGroup.PG_STRUCTURAL);
    }

    /// <summary>
    /// Binds six design result parameters to structural columns under the structural group.
    /// </summary>
    public static void CreateColumnDesignDecisiveForceParameters(Document doc)
    {
        List<SharedParameter.Parameter> parameterList = new List<SharedParameter.Parameter>()
        {
            SharedParameter.Parameter.BrareRio_DesignNormalForce,
            SharedParameter.Parameter.BrareRio_DesignMomentMy,
            SharedParameter.Parameter.BrareRio_DesignMomentMz,
            SharedParameter.Parameter.BrareRio_DesignAsLongitudinal,
            SharedParameter.Parameter.BrareRio_DesignReinforcementRatio,
            SharedParameter.Parameter.BrareRio_DesignCombination
        };
        foreach (SharedParameter.Parameter parameterKey in parameterList)
        {
            SharedParameter sharedParameter = new SharedParameter(doc, parameterKey);
            // The loop uses continue rather than return, so one parameter that is already present
            // does not stop the rest of the list from being bound; a project with only some of
            // them gets the missing ones.
            if (sharedParameter.exists() == true)
            {
                continue;
            }
            sharedParameter.addForInstances(BuiltInCategory.OST_StructuralColumns, BuiltInParameterGroup.PG_STRUCTURAL);
        }
    }

    /// <summary>
    /// Point loads and line loads receive the load hosting subsystem parameter.
    /// </summary>
    public static void CreateLoadHostingSubsystemParameter(Document doc)
    {
        SharedParameter sharedParameter = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_LoadHostingSubsystem);
        if (sharedParameter.exists() == true)
        {
            return;
        }
        CategorySet categorySet = doc.Application.Create.NewCategorySet();
        // Categories are looked up here with Category.GetCategory from the Revit API, where the
        // other methods use the getCategoryForBuiltIn helper on the document.
        categorySet.Insert(Category.GetCategory(doc, BuiltInCategory.OST_PointLoads));
        categorySet.Insert(Category.GetCategory(doc, BuiltInCategory.OST_LineLoads));
        sharedParameter.addForInstances(categorySet, BuiltInParameterGroup.PG_STRUCTURAL);
    }

    /// <summary>
    /// Adds the flag for creating design elements to walls, under the structural group.
    /// </summary>
    public static void CreateDesignElementParameters(Document doc)
    {
            SharedParameter createDesignElements = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_CreateDesignElementForResultants);
            if (createDesignElements.exists() == false)
            {
                createDesignElements.addForInstances(BuiltInCategory.OST_Walls, BuiltInParameterGroup.PG_STRUCTURAL);
            }
    }
  }
}

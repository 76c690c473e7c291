/*
 * Mirrors, for one Revit project, a set of on/off choices that each stand for one or more shared
 * parameters, and applies those choices back to the project. The document constructor reads each
 * parameter's current state into a flag and a display name. The UI can then flip the flags through
 * setters that raise PropertyChanged. WriteToDocument first creates or removes the parameters to
 * match the flags in one transaction. When the primary group, element name or design element flag
 * is on, a second transaction copies values from each structural element's properties onto those
 * parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;



namespace BrareRio.Analysis
{
    /// <summary>
    /// Bindable settings object: each Use flag follows the same pattern of a backing field, a
    /// guarded setter and a matching read-only name string filled only by the document constructor.
    /// </summary>
    public class ProjectParameterChoice : INotifyPropertyChanged
    {
        private bool _usePrimaryGroup;
        public bool UsePrimaryGroup
        {
            get => _usePrimaryGroup;
            set
            {
                // Assigning the value already held returns early, so no event fires and
                // AnyPropertyChanged is not set by a no-op assignment.
                if (value == _usePrimaryGroup) return;

                _usePrimaryGroup = value;
                NotifyPropertyChanged(nameof(UsePrimaryGroup));
            }
        }

        /// <summary>
        /// Name strings have private setters and are written only in the document constructor; with
        /// the parameterless constructor they stay null.
        /// </summary>
        public string PrimaryGroupParameterName { get; private set; }

        private bool _useBrarerioLevel;
        public bool UseBrarerioLevel
        {
            get => _useBrarerioLevel;
            set
            {
                if (value == _useBrarerioLevel) return;

                _useBrarerioLevel = value;
                NotifyPropertyChanged(nameof(UseBrarerioLevel));
            }
        }

        public string BrarerioLevelParameterName { get; private set; }

        private bool _useLoadDistributionArea;
        public bool UseLoadDistributionArea
        {
            get => _useLoadDistributionArea;
            set
            {
                if (value == _useLoadDistributionArea) return;

                _useLoadDistributionArea = value;
                NotifyPropertyChanged(nameof(UseLoadDistributionArea));
            }
        }

        public string LoadDistributionAreaParameterName { get; private set; }

        private bool _useExcentricity;
        public bool UseExcentricity
        {
            get => _useExcentricity;
            set
            {
                if (value == _useExcentricity) return;

                _useExcentricity = value;
                NotifyPropertyChanged(nameof(UseExcentricity));
            }
        }

        public string UseExcentricityParameterName { get; private set; }

        private bool _useEffectiveWidthOfTBeam;
        public bool UseEffectiveWidthOfTBeam
        {
            get => _useEffectiveWidthOfTBeam;
            set
            {
                if (value == _useEffectiveWidthOfTBeam) return;

                _useEffectiveWidthOfTBeam = value;
                NotifyPropertyChanged(nameof(UseEffectiveWidthOfTBeam));
            }
        }

        public string EffectiveWidthOfTBeamParameterName { get; private set; }

        private bool _useElementName;
        public bool UseElementName
        {
            get => _useElementName;
            set
            {
                if (value == _useElementName) return;

                _useElementName = value;
                NotifyPropertyChanged(nameof(UseElementName));
            }
        }

        public string ElementNameParameterName { get; private set; }

        /// <summary>
        /// A single flag governs three parameters: its initial value follows only the subsystem
        /// name parameter, and turning it off removes name, path and load take-down together.
        /// </summary>
        private bool _useSubsystemProperties;
        public bool UseSubsystemProperties
        {
            get => _useSubsystemProperties;
            set
            {
                if (value == _useSubsystemProperties) return;

                _useSubsystemProperties = value;
                NotifyPropertyChanged(nameof(UseSubsystemProperties));
            }
        }

        public string SubsystemNameParameterName { get; private set; }

        /// <summary>
        /// Empty rather than null when the document has no subsystem path parameter, so callers can
        /// display it without a null check.
        /// </summary>
        public string SubsystemPathParameterName { get; private set; }

        /// <summary>
        /// Has no Use flag of its own; it is created or removed together with the subsystem
        /// properties.
        /// </summary>
        public string UseForLoadTakeDownParameterName { get; private set; }

        private bool _useMeshDensity;
        public bool UseMeshDensity
        {
            get => _useMeshDensity;
            set
            {
                if (value == _useMeshDensity) return;

                _useMeshDensity = value;
                NotifyPropertyChanged(nameof(UseMeshDensity));
            }
        }

        public string MeshDensityParameterName { get; private set; }

        private bool _useSoilProfile;
        public bool UseSoilProfile
        {
            get => _useSoilProfile;
            set
            {
                if (value == _useSoilProfile) return;

                _useSoilProfile = value;
                NotifyPropertyChanged(nameof(UseSoilProfile));
            }
        }

        public string SoilProfileParameterName { get; private set; }

        public bool _useDesignElementParameters;
        public bool UseDesignElementParameters
        {
            get => _useDesignElementParameters;
            set
            {
                if (value == _useDesignElementParameters) return;

                _useDesignElementParameters = value;
                NotifyPropertyChanged(nameof(UseDesignElementParameters));
            }
        }

        public string UseDesignElementParametersName { get; private set; }

        private bool _useColumnDesignParameters;
        public bool UseColumnDesignParameters
        {
            get => _useColumnDesignParameters;
            set
            {
                if (value == _useColumnDesignParameters) return;

                _useColumnDesignParameters = value;
                NotifyPropertyChanged(nameof(UseColumnDesignParameters));
            }
        }

        /// <summary>
        /// Holds a combined label rather than a single parameter name, because the column design
        /// flag covers several parameters.
        /// </summary>
        public string UseColumnDesignParametersName { get; private set; }


        /// <summary>
        /// Becomes true on the first real flag change and is never reset in this class, so it tells
        /// whether anything differs from the state read at construction.
        /// </summary>
        public bool AnyPropertyChanged { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every guarded setter routes through here, which is why AnyPropertyChanged tracks all
        /// flags; the event is raised only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            AnyPropertyChanged = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves every flag false and every name null; no document is read.
        /// </summary>
        public ProjectParameterChoice()
        {
            
        }

        /// <summary>
        /// Each flag starts from the SharedParameter's exists() result and each name from
        /// getName(). The backing fields are assigned directly, so no PropertyChanged event fires
        /// and AnyPropertyChanged stays false after construction.
        /// </summary>
        public ProjectParameterChoice(Autodesk.Revit.DB.Document doc)
        {
            var param = new SharedParameter(doc, SharedParameter.Parameter.PrimaryGroup);
            _usePrimaryGroup = param.exists();
            PrimaryGroupParameterName = param.getName();
            
            param = new SharedParameter(doc, SharedParameter.Parameter.Level);
            _useBrarerioLevel = param.exists();
            BrarerioLevelParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.LoadDistributionArea);
            _useLoadDistributionArea = param.exists();
            LoadDistributionAreaParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.UseExcentricity);
            _useExcentricity = param.exists();
            UseExcentricityParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.EffectiveWidth);
            _useEffectiveWidthOfTBeam = param.exists();
            EffectiveWidthOfTBeamParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.ElementName);
            _useElementName = param.exists();
            ElementNameParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemName);
            _useSubsystemProperties = param.exists();
            SubsystemNameParameterName = param.getName();

            // The subsystem path name is looked up only when the document reports that parameter;
            // otherwise it becomes an empty string.
            if(BrareRio.DBUtils.Parameters.hasParameter(doc,SharedParameter.Parameter.BrareRio_SubsystemPath))
            {
                SubsystemPathParameterName = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemPath).getName();
            }
            else
            {
                SubsystemPathParameterName = string.Empty;
            }
            // Read without an existence check and without setting any flag, since this parameter
            // rides on UseSubsystemProperties.
            UseForLoadTakeDownParameterName = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_UseForLoadTakeDown).getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_MeshDensity);
            _useMeshDensity = param.exists();
            MeshDensityParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SoilProfile);
            _useSoilProfile = param.exists();
            SoilProfileParameterName = param.getName();

            param = new SharedParameter(doc, SharedParameter.Parameter.BrareRio_CreateDesignElementForResultants);
            _useDesignElementParameters = param.exists();
            UseDesignElementParametersName = param.getName();

            // Column design availability is judged by the clear cover parameter alone, even though
            // the choice covers more parameters.
            param = new SharedParameter(doc, SharedParameter.Parameter.CLEAR_COVER);
            _useColumnDesignParameters = param.exists();
            // Builds a display label from two names plus a trailing ellipsis, e.g. names "Cover"
            // and "Combination" give "Cover, Combination, ...".
            UseColumnDesignParametersName = param.getName()+", "+ new SharedParameter(doc, SharedParameter.Parameter.BrareRio_DesignCombination).getName() + ", ...";
        }

        /// <summary>
        /// Applies the flags in two steps. The first transaction makes the parameter set match
        /// every flag. The second transaction runs only after the first has committed and only when
        /// a value-carrying flag is on; it fills element values.
        /// </summary>
        public void WriteToDocument(Autodesk.Revit.DB.Document doc)
        {
            // Revit requires an open transaction to change the document; the using block disposes
            // it even if a factory call throws before Commit.
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Update SharedParameters"))
            {
                t.Start();

                // Every flag is applied both ways: true calls the matching factory method, false
                // calls remove() on the parameter. So after this block the document reflects the
                // current flags, not only the ones that changed.
                if (UsePrimaryGroup)
                {
                    ProjectParameterFactory.CreatePrimaryGroupParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.PrimaryGroup).remove();
                }

                if (UseBrarerioLevel)
                {
                    ProjectParameterFactory.CreateBrarerioLevelParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.Level).remove();
                }

                if (UseLoadDistributionArea)
                {
                    ProjectParameterFactory.CreateLARParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.LoadDistributionArea).remove();
                }

                if (UseExcentricity)
                {
                    ProjectParameterFactory.CreateExcentricityParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.UseExcentricity).remove();
                }

                if (UseEffectiveWidthOfTBeam)
                {
                    ProjectParameterFactory.CreateEffectiveWidthParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.EffectiveWidth).remove();
                }

                if (UseElementName)
                {
                    ProjectParameterFactory.CreateElementTitleParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.ElementName).remove();
                }

                // Removing subsystem properties removes all three related parameters, including
                // path and load take-down, which have no flags of their own.
                if (UseSubsystemProperties)
                {
                    ProjectParameterFactory.CreateSubsystemPropertiesParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemName).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SubsystemPath).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_UseForLoadTakeDown).remove();
                }

                if(UseMeshDensity)
                {
                    ProjectParameterFactory.CreateMeshDensityParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_MeshDensity).remove();
                }

                if (UseSoilProfile)
                {
                    ProjectParameterFactory.CreateSoilProfileParameter(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_SoilProfile).remove();
                }

                if (UseDesignElementParameters)
                {
                    ProjectParameterFactory.CreateDesignElementParameters(doc);
                }
                else
                {
                    // Turning design element parameters off also removes ES_GROUP and
                    // BrareRio_IMPORT_USER_FLAGS, which have no flag of their own.
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_CreateDesignElementForResultants)?.remove();
                    new SharedParameter(doc, SharedParameter.Parameter.ES_GROUP)?.remove();
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_IMPORT_USER_FLAGS)?.remove();
                }

                // Turning the option on runs two factory methods; turning it off removes six
                // parameters by hand, from clear cover to the second custom design element
                // property name.
                if (UseColumnDesignParameters)
                {
                    ProjectParameterFactory.CreateDesignGroupParameter(doc);
                    ProjectParameterFactory.CreateColumnDesignDecisiveForceParameters(doc);
                }
                else
                {
                    new SharedParameter(doc, SharedParameter.Parameter.CLEAR_COVER).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_DesignCombination).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.BrareRio_DesignGroup).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.DESIGN_TYPE).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME).remove();
                    new SharedParameter(doc, SharedParameter.Parameter.CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME_2).remove();
                }
                // The parameter changes become visible in the document here, before the value pass
                // below starts its own transaction.
                t.Commit();
            }

            // Only these three flags have values copied from element properties; the other
            // parameters are created or removed without being filled.
            if (UsePrimaryGroup || UseElementName || UseDesignElementParameters)
            {
                using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Update SharedParameters"))
                {
                    t.Start();
                    // PropertyManager supplies each element's properties, the source of the values
                    // written onto the shared parameters.
                    Properties.PropertyManager pm = new Properties.PropertyManager(doc);
                    // Only walls, floors, structural framing, structural columns and structural
                    // foundations are visited; elements of other categories keep whatever values
                    // they had.
                    var builtInCategories = new List<Autodesk.Revit.DB.BuiltInCategory>
                    {
                        Autodesk.Revit.DB.BuiltInCategory.OST_Walls,
                        Autodesk.Revit.DB.BuiltInCategory.OST_Floors,
                        Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming, Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns , Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFoundation
                    };
                    var multicatFilter = new Autodesk.Revit.DB.ElementMulticategoryFilter(builtInCategories);
                    var collector = new Autodesk.Revit.DB.FilteredElementCollector(doc).WherePasses(multicatFilter);
                
                    // Visits every element of those categories in the document, instances and any
                    // types alike.
                    foreach (Autodesk.Revit.DB.Element element in collector)
                    {
                        var prop = pm.getProperties(element);

                        // Elements for which the manager returns no properties are left untouched.
                        if (prop == null)
                            continue;

                        // Parameters are found by GUID, not by name; get_Parameter returns null
                        // when the element does not have that parameter, so each write happens
                        // only where the parameter is present.
                        var param = element.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.PrimaryGroup));
                        if (param != null)
                        {
                            param.Set(prop.PrimaryGroup);
                        }
                        param = element.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.ElementName));
                        if (param != null)
                        {
                            param.Set(prop.Name);
                        }

                        // Only area properties carry the design element option, so other property
                        // types never have that parameter set here.
                        if (prop is Properties.ESAreaProperties )
                        {
                            var areaProperty = prop as Properties.ESAreaProperties ;
                            param = element.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_CreateDesignElementForResultants));
                            if (param != null)
                            {
                                // The boolean is stored as an integer, 1 for true and 0 for false,
                                // which is how Revit holds yes/no parameter values.
                                param.Set(areaProperty.CreateDesignElementForResultants ? 1 : 0);
                            }
                        }
                    }

                    // Committing applies all element value writes at once; if an exception leaves
                    // the loop first, disposing the uncommitted transaction rolls them back.
                    t.Commit();
                }
            }
        }
    }
}

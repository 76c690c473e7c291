/*
 * Turns Revit area elements, such as walls and floors, into text records that are written to a
 * StreamWriter. GAR2 writes one "SAR" line that holds the material, group, fixation, local axes,
 * reference placement, mesh size, thickness and title. A GUID line follows it, and for a curved
 * analytical surface a block of "SARP SPLI" grid points comes after that. The grid is sampled by
 * building a temporary divided surface inside a transaction that is rolled back, and the grid-node
 * UVs it yields are then evaluated on the analytical face. AttributeGAR writes a separate "SAR
 * PROP" line, and the wall and floor subclasses reuse GAR2's output unchanged.
 */
using System;
using System.Diagnostics;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using ESAreaProperties = BrareRio.Analysis.Properties.ESAreaProperties;
using Document = Autodesk.Revit.DB.Document;
using Face = Autodesk.Revit.DB.Face;
using Floor = Autodesk.Revit.DB.Floor;
using Material = Autodesk.Revit.DB.Material;
using Transform = Autodesk.Revit.DB.Transform;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Holds a pair of indices and a double exactly as passed to the constructor; nothing in this
    /// class derives or checks them.
    /// </summary>
    public class GARPoly
    {
        public double m_umfang;
        public int    m_indexStart;
        public int    m_indexEnd;
        
        public GARPoly( int indexStart, int indexEnd, double umfang )
        {
            m_indexStart = indexStart;
            m_indexEnd   = indexEnd;
            m_umfang     = umfang;
        }
    }

    /// <summary>
    /// Area record for export; holds the resolved material and the area properties that drive most
    /// of the optional clauses written by subPrint.
    /// </summary>
    public class GAR2 : StructuralElementExportableBase, IExportableWithMaterial
    {
        // all internally stored coordinates are in HostUnits [ft] 
        public double  Thickness;
        public bool    FacingFlipped;
        public XYZ     LocalZ       =  new XYZ();
        private Material m_material;
        protected BrareRio.Analysis.Properties.ESAreaProperties m_areaProperties; // documented properties for export.
        public Material Material
        {
            get { return m_material; }
        }

        /// <summary>
        /// A null element throws, but null props are accepted and give StructuralAreaId 0. The
        /// material id comes from MaterialHelper and is resolved in the element's own document, so
        /// m_material stays null if there is no document or the id is not a Material.
        /// </summary>
        public GAR2(Element element, XYZ normal, BrareRio.Analysis.Properties.ESAreaProperties props)
          : base(element)
        {
            if ( element == null )
                throw new ArgumentNullException();
            LocalZ          = normal; 
            m_areaProperties = props;
            StructuralAreaId = ( props != null ) ? props.Id : 0;

            ElementId elId = MaterialHelper.getElementMaterial(element);
            m_material = element.Document?.GetElement( elId ) as Material;
        }

        public int BrarerioMaterialId { get; set; }
        public int BrarerioReinforcementMaterialId { get; set; }
        public int StructuralAreaId { get; set; }
        public string BrarerioName
        {
            get
            {
                // Falls back to an empty string both when no properties are set and when their
                // Name is null.
                return m_areaProperties?.Name ?? String.Empty;
            } 
        }

        /// <summary>
        /// The key is just the material's UniqueId, so every area without a material gets the same
        /// empty key.
        /// </summary>
        public string CreateUniqueMaterialKey()
        {
            var sbMatName = new StringBuilder();
            if ( Material != null ) 
                sbMatName.Append( Material.UniqueId.ToString() );
            return sbMatName.ToString();
        }


        /// <summary>
        /// Writes the clauses in a fixed order: id, material block, group, fixation, axes, QREF,
        /// mesh size, thickness and title, then a GUID line, then the curved-surface points.
        /// </summary>
        protected override void subPrint( System.IO.StreamWriter sr, System.Globalization.NumberFormatInfo nfi )
        {
            Document  doc = Application.Instance.RevitDocument;
            ISystemConverter converter = getConverter();

            sr.Write( "SAR" );
            // With no properties the id is 0 and the line starts with a bare "SAR".
            if ( StructuralAreaId > 0 )
                sr.Write( " {0}  ", StructuralAreaId );

            // MNO, MRF and NRA are only written when a material id has been assigned; MRF also
            // needs a nonzero reinforcement id.
            if (BrarerioMaterialId != 0)
            {
                sr.Write( " MNO {0}", BrarerioMaterialId );

                if ( BrarerioReinforcementMaterialId != 0 )
                {
                    sr.Write( " MRF {0}", (int) BrarerioReinforcementMaterialId );
                }

                if ( m_areaProperties.StiffnessFormulation != 7 )
                {
                    sr.Write( " NRA {0}", m_areaProperties.StiffnessFormulation );
                }
            }

            if ( m_areaProperties.PrimaryGroup > 0 )
            {
                sr.Write( " GRP {0}", m_areaProperties.PrimaryGroup );
            }
            if ( getFix().Length > 0 )
                sr.Write( " FIX {0}", getFix() );

            string strQREF;

            // Global X and Z are the defaults used when no analytical local coordinate system can
            // be read.
            XYZ basisX = XYZ.BasisX;
            XYZ basisZ = XYZ.BasisZ;

            var model = Element.GetAnalyticalModel() as AnalyticalModelSurface;
            bool hasModel = model != null;    
            if ( hasModel )
            {
                var lcs = model.GetLocalCoordinateSystem();
                hasModel = lcs != null;
                if ( hasModel )
                {
                    // The axes are crossed on purpose: the local Z axis is printed as NX/NY/NZ and
                    // the local X axis as DRX/DRY/DRZ.
                    basisZ = lcs.BasisX;
                    basisX = lcs.BasisZ;
                }
            }
            if ( ! hasModel )
            {
                Application.Instance.logWarning( $"SAR export: cannot extract AnalyticalModelSurface from Element {Element.Id}" );
                // Without an analytical model only a wall gets a better NX, its Orientation; DRX
                // stays global Z.
                if ( m_revitElement is Wall wall )  
                    basisX = wall.Orientation;
            }

            // Both vectors are moved into the target system and normalized, so only unit
            // directions are written.
            basisZ = converter.toCdbVec( basisZ ).Normalize();
            basisX = converter.toCdbVec( basisX ).Normalize();
            sr.Write( " NX {0} NY {1} NZ {2} DRX {3} DRY {4} DRZ {5}",
                basisX.X.ToString( "F", nfi ), basisX.Y.ToString( "F", nfi ), basisX.Z.ToString( "F", nfi ),
                basisZ.X.ToString( "F", nfi ), basisZ.Y.ToString( "F", nfi ), basisZ.Z.ToString( "F", nfi ) 
                );

            // QREF stays CENT unless eccentricity is allowed globally; "automatic" asks the Revit
            // floor or wall projection through determineReferenceFromModel.
            strQREF = "CENT";
            if ( StructuralElementExportableBase.AllowExcentricity )
            {
                if ( m_areaProperties.ElementPlacement == BrareRio.Analysis.Properties.ESAreaProperties.ElementPlacementType.above )
                {
                    strQREF = "ABOV";
                }
                else if ( m_areaProperties.ElementPlacement == BrareRio.Analysis.Properties.ESAreaProperties.ElementPlacementType.below )
                {
                    strQREF = "BELO";
                }
                else if ( m_areaProperties.ElementPlacement == BrareRio.Analysis.Properties.ESAreaProperties.ElementPlacementType.automatic )
                {
                    strQREF = determineReferenceFromModel();
                }
            }
            sr.Write( " QREF {0}", strQREF );

            if ( m_areaProperties.MeshDensity > 0.0 )
            {
                // MeshDensity is stored in feet and written in metres with an explicit [m] tag;
                // zero or negative values write nothing.
                double dAreaS = Utils.Units.ft2m( m_areaProperties.MeshDensity );
                sr.Write( " H1 {0}[m]", dAreaS.ToString( "F", nfi ) );
            }

            // Thickness is written as stored; no unit conversion is applied in this method.
            sr.Write( $" T {Thickness.ToString( "F", nfi )}" );

            // title / description output
            string sarTitle = m_areaProperties.Name;
            // The title falls back in turn from the properties name to the Mark parameter and then
            // to the element name, and is left out when all three are blank.
            if ( string.IsNullOrWhiteSpace( sarTitle ) )
            {
                var desc = Element?.get_Parameter( BuiltInParameter.ALL_MODEL_MARK );
                if ( desc?.HasValue == true )
                {
                    sarTitle = desc.AsString();
                }
            }
            if ( string.IsNullOrWhiteSpace( sarTitle ) )
            {
                sarTitle = Element?.Name ?? string.Empty;
            }
            if ( !string.IsNullOrWhiteSpace( sarTitle ) )
            {
                sr.Write( " TITL \"{0}\"", sarTitle );
            }
            sr.WriteLine();
            if ( uniqueId().Length > 0 ) sr.WriteLine( "GUID \"{0}\"",uniqueId() );

            // The point block must follow the SAR and GUID lines, since it is written after the
            // record's line has ended.
            exportSurfaceDefinition( sr, nfi );
        }

        /// <summary>
        /// Planar surfaces write nothing here. Linked documents and grid failures are logged and
        /// skipped. Each sampled point is converted from feet to metres, then mapped through the
        /// converter's transform, flattened to Z 0 for slab export and written with its u and v
        /// grid indices; a blank line closes the block.
        /// </summary>
        private void exportSurfaceDefinition( System.IO.StreamWriter sr, System.Globalization.NumberFormatInfo nfi )
        {
            var aModel = Element.GetAnalyticalModel() as AnalyticalModelSurface;
            if ( aModel == null )
            {
                Application.Instance.logWarning( $"SAR export: cannot extract AnalyticalModelSurface from Element {Element.Id}" );
                return;
            }

            if ( aModel.IsPlanar() ) return;

            if ( m_revitElement.Document.IsLinked )
            {
                // since we only create the points grid within the active document... we return here.
                Application.Instance.logError( $"SAR export: unable to extract surface definition from curved areas in linked projects. Element: {Element.Id}" );
                Debug.rvt_assert( false );
                return;
            }

            XYZ[,] ptsGrid = getSurfacePointGrid(aModel);
            if ( ptsGrid == null )
            {
                Application.Instance.logError( $"SAR export: error creating Surface Point Grid for Element {Element.Id}" );
                return;
            }

            // The conversion transform is obtained by handing the identity to toCdbMatrix, and it
            // is applied to points that are already in metres.
            Transform convMatrix = getConverter().toCdbMatrix( Transform.Identity );
            for( int i = 0; i < ptsGrid.GetLength(0); i++ )
            {
                for ( int j = 0; j < ptsGrid.GetLength( 1 ); j++ )
                {
                    // Null entries come from grid nodes with no UV and are skipped, so the written
                    // i/j indices can have gaps.
                    if ( ptsGrid[i, j] != null )
                    {
                        XYZ pt = Utils.Units.pt2m( ptsGrid[i, j] );
                        pt = convMatrix.OfPoint( pt );
                        if ( ExportToSlabSystem )
                        {
                            pt = new XYZ( pt.X, pt.Y, 0 );
                        }
                        sr.WriteLine( " SARP SPLI {0} {1} X {2} Y {3} Z {4}", i, j,
                            pt.X.ToString( "F", nfi ),
                            pt.Y.ToString( "F", nfi ),
                            pt.Z.ToString( "F", nfi )
                        );
                    }
                }
            }
            sr.WriteLine();
        }

        /// <summary>
        /// uDim and vDim request 10 divisions each, but the array is sized from the divided
        /// surface's actual gridline counts, so the result can be larger or smaller than 10 by 10.
        /// </summary>
        private XYZ[,] getSurfacePointGrid( AnalyticalModelSurface aModel, int uDim = 10, int vDim = 10 )
        {
            Document    doc    = m_revitElement.Document;

            XYZ[,] result = null;

            UV[,] uvPoints = null;

            Face face = GeometryHelper.getAnalyticalModelFace( aModel );
            if (face == null)
            {
                Application.Instance.logWarning( $"SAR export: cannot find AnalyticalModelSurface Face from Element {Element.Id}" );
                return null;
            }

            // The divided surface is only a temporary tool to get node UVs; a transaction is
            // needed to create it.
            using ( var tr = new Autodesk.Revit.DB.Transaction( doc ) )
            {
                tr.Start( "getSurfacePointGrid" );
                DividedSurface divSrf = GeometryHelper.creatDividedSurfaceFromFace( doc, face, uDim, vDim );
                // Regenerates so the new divided surface has its gridlines computed before
                // GetGridNodeUV is called.
                doc.Regenerate();

                uvPoints = new UV[divSrf.NumberOfUGridlines, divSrf.NumberOfVGridlines];
                var node = new GridNode();
                for ( int uidx = 0; uidx < divSrf.NumberOfUGridlines; uidx++ )
                {
                    node.UIndex = uidx;
                    for ( int vidx = 0; vidx < divSrf.NumberOfVGridlines; vidx++ )
                    {
                        node.VIndex = vidx;
                        UV uv       = divSrf.GetGridNodeUV( node );
                        uvPoints[uidx, vidx] = uv;
                    }
                }

                // Deleting the surface and rolling back leaves the document as it was; only the
                // copied UV values survive the block.
                doc.Delete(divSrf.Id);
                tr.RollBack();
            }

            // for executed ones we construct the points:
            face = GeometryHelper.getAnalyticalModelFace( aModel );
            // The face is fetched again after the transaction, and the UVs are evaluated on that
            // face into model points in feet.
            result = new XYZ[uvPoints.GetLength( 0 ), uvPoints.GetLength( 1 )];
            for ( int uIdx = 0; uIdx < uvPoints.GetLength(0); uIdx++ )
            {
                for ( int vIdx = 0; vIdx < uvPoints.GetLength(1); vIdx++ )
                {
                    result[uIdx, vIdx] = uvPoints[uIdx, vIdx] != null
                        ? face.Evaluate( uvPoints[uIdx, vIdx] )
                        : null;
                }
            }
            return result;            
        }

        /// <summary>
        /// Only floors and walls are asked for their analytical projection; any other element, and
        /// any projection other than Top, Center or Bottom, gives "CENT".
        /// </summary>
        string determineReferenceFromModel()
        {
            var prot = SurfaceElementProjectionZ.Center;

            if ( m_revitElement is Floor )
            {
                prot = AnalyticalProjectionHelper.getAnalyticalProjectionTypeFromFloor( (Floor) m_revitElement );
            }
            else if ( m_revitElement is Wall )
            {
                prot = AnalyticalProjectionHelper.getAnalyticalProjectionTypeFromWall( (Wall) m_revitElement );
            }

            switch ( prot )
            {
                case SurfaceElementProjectionZ.Top:
                    return "ABOV";
                case SurfaceElementProjectionZ.Center:
                    return "CENT";
                case SurfaceElementProjectionZ.Bottom:
                    return "BELO";
            }
            return "CENT";
        }

        /// <summary>
        /// Uses the same helper as the constructor but returns the raw id without resolving it to a
        /// Material.
        /// </summary>
        ElementId getMaterialId()
        {
            return MaterialHelper.getElementMaterial( m_revitElement );
        }

    } // end of class GAR2

    /// <summary>
    /// Writes one "SAR PROP" line. FIX appears only when fixation text exists, and CB and CT appear
    /// only when they are not zero within the tolerance of Utils.Math.isZero.
    /// </summary>
    public class AttributeGAR : StructuralElementExportableBase
    {
        public AttributeGAR(Element revitElement) :
            base(revitElement)
        {
        }

        public double CB;
        public double CT;

        protected override void subPrint( System.IO.StreamWriter sr, System.Globalization.NumberFormatInfo nfi )
        {
            sr.Write( "SAR PROP" );
            if ( getFix().Length > 0 ) sr.Write( " FIX {0}", getFix() );
            if ( !Utils.Math.isZero( CB ) ) sr.Write( " CB {0}", CB.ToString( "F", nfi ) );
            if ( !Utils.Math.isZero( CT ) ) sr.Write( " CT {0}", CT.ToString( "F", nfi ) );
            sr.WriteLine();
        }
    };

    /// <summary>
    /// Wall area record; it adds a core-wall assignment, empty by default, and design-element flags
    /// on top of GAR2's output.
    /// </summary>
    public class StructuralWallExportable : GAR2
    {
        public string CoreWallAssignment { get; set;} = string.Empty;

        public StructuralWallExportable( Element element, XYZ normal, ESAreaProperties props )
            :
            base( element, normal, props )
        {
        }

        /// <summary>
        /// Read from the area properties on each access, so it needs properties to have been
        /// supplied.
        /// </summary>
        public bool CreateDesignElement => m_areaProperties.CreateDesignElementForResultants;
        public bool DesignElementCreateSection { get; set; }
    } // end of class StructuralWallExportable

    /// <summary>
    /// Floor variant with no added state; it keeps GAR2's output and exists as a separate type.
    /// </summary>
    public class StructuralFloorExportable : GAR2
    {
        public StructuralFloorExportable( Element element, XYZ normal, ESAreaProperties props )
            :
            base( element, normal, props )
        {
        }
    }
}

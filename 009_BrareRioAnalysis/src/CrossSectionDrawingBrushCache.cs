/*
 * Loads a fixed set of cross-section brushes once and hands them out through one shared instance.
 * The converters and the mapping dialog read these brushes each time a section symbol is drawn, so
 * repeated bindings reuse the same Brush objects instead of looking them up again.
 */
using System.Windows.Media;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Drawing brushes singleton - these brushes preload the required geometry once.
    /// </summary>
    internal class CrossSectionDrawingBrushCache
    {
        public Brush TBeamDrawingBrush { get; private set; }
        public Brush RectBeamDrawingBrush { get; private set; }
        public Brush RectColumnDrawingBrush { get; private set; }
        public Brush AnnularDrawingBrush { get; private set; }
        public Brush PolygonalDrawingBrush { get; private set; }
        public Brush SteelProfileDrawingBrush { get; private set; }
        public Brush UnspecifiedProfileDrawingBrush { get; private set; }
        public Brush MissingProfileDrawingBrush { get; private set; }

        /// <summary>
        /// Stays null until Instance is first read, so no resource lookup happens before the first
        /// symbol is drawn.
        /// </summary>
        private static CrossSectionDrawingBrushCache _instance;
        /// <summary>
        /// The first read creates the cache; every later read returns that same object.
        /// </summary>
        public static CrossSectionDrawingBrushCache Instance
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = new CrossSectionDrawingBrushCache();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each of the eight properties is filled by name from PublicResources here and is never
        /// assigned again.
        /// </summary>
        private CrossSectionDrawingBrushCache()
        {
            TBeamDrawingBrush = PublicResources.GetBrush( "TBeamCrossSectionBrush" );
            RectBeamDrawingBrush = PublicResources.GetBrush( "RectBeamCrossSectionBrush" );
            RectColumnDrawingBrush = PublicResources.GetBrush( "RectColumnCrossSectionBrush" );
            AnnularDrawingBrush = PublicResources.GetBrush( "AnnularCrossSectionBrush" );
            PolygonalDrawingBrush = PublicResources.GetBrush( "PolygonalCrossSectionBrush" );
            SteelProfileDrawingBrush = PublicResources.GetBrush( "IProfileCrossSectionSymbol" );
            UnspecifiedProfileDrawingBrush = PublicResources.GetBrush( "UnspecifiedCrossSectionBrush" );
            MissingProfileDrawingBrush = PublicResources.GetBrush( "WarningSignBrush" );
        }
    }
}

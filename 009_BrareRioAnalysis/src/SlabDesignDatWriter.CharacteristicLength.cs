// The part of SlabDesignDatWriter that is missing from the repo: SetCharacteristicLen, written from its
// caller ReadStructuralAreaInfos and the LEN define it feeds.
using System.Collections.Generic;
using BrareRio.Analysis.Data.Info;

namespace BrareRio.Analysis
{
    public partial class SlabDesignDatWriter
    {
        /// <summary>
        /// The characteristic length [m] of the design (LEN) is the largest extent (width or
        /// height) of its structural areas; without areas of known size it stays at its default.
        /// </summary>
        private void SetCharacteristicLen( IEnumerable<StructuralArea> areas )
        {
            double len = 0.0;
            foreach( StructuralArea area in areas )
            {
                len = System.Math.Max( len, System.Math.Max( area.Width, area.Height ) );
            }
            if( len > 0.0 )
            {
                _characteristicLen = len;
            }
        }
    }
}

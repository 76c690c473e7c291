/*
 * Input record with one option, gaus, which the constructor sets to its attribute default of NO
 * before any other value is assigned.
 */
using System.Linq;

namespace BrareRio.Analysis.Decreator {
  public class CTRL : InputRecord {
    [DatItem("GAUS", Default = GAUS.NO, Description = "Qaud forces to interpolate from gauss point forces (YES) or nodal forces (NO)")]
    public GAUS gaus;

    public CTRL() {
      DatItemAttribute.SetDefaultValues(this);
    }

    public enum GAUS {
      NO,
      YES,
    }
  }
}

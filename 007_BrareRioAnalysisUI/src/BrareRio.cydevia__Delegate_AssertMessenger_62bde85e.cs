/*
 * DECLARES A CALLBACK TYPE THAT TAKES A CONDITION AND ITS WARNING TEXT.
 */
using System.Windows.Forms;

namespace BrareRio.Analysis.UI {
    public delegate void AssertMessenger( bool condition, string warning_txt );
}

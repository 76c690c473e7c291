/*
 * Reads and writes the system settings of a CDB database: design code, project title, gravity
 * direction and group divisor. Reads build a BrarerioSystem or DesignCodeProvider on the fly.
 * Writes, initialization and the system-info check go through one BrarerioCdbInitializer created
 * over the same ICdb in the constructor. Gravity crosses the interface as an int, with 1 for Z and
 * 0 for Y.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.DB;
using BrareRio.DBUtils;

namespace BrareRio.Analysis {
    public class CDBaseSystemAgent : ICDBaseSystemAgent {
        ICdb _cdb;
        BrarerioCdbInitializer _cdbInitializer;

        public CDBaseSystemAgent(ICdb cdb) {
            if (cdb == null) throw new ArgumentNullException();

            _cdb = cdb;
            _cdbInitializer = new BrarerioCdbInitializer(cdb);
        }

        public bool IsDesignCodeInitialized() {
            return _cdbInitializer.HasSystemInfo();
        }

        public DesignCodeCountry ReadDesignCode() {
            DesignCodeProvider dcProvider = DesignCodeProvider.Create(_cdb);
            return dcProvider.Country;
        }

        public bool Read(out int directionOfZAxis, out string projectTitle, out int groupDivisor) {
            BrarerioSystem sys = new BrarerioSystem(_cdb);

            projectTitle = sys.SystemName ?? String.Empty;
            // Any vector not within 0.001 of +Z, including -Z, reads as 0, which Write later turns
            // into AxisY.
            directionOfZAxis = sys.GravityDirection.IsAlmostEqualTo(XYZ.BasisZ, 0.001) ? 1 : 0;
            groupDivisor = sys.GroupDivisor;
            // There is no failure path; the result is true whenever no exception is thrown.
            return true;
        }

        public bool Write(int directionOfZAxis, string projectTitle, int groupDivisor) {
            return _cdbInitializer.UpdateSystem(ToGravityDirectionEnum(directionOfZAxis), projectTitle, groupDivisor);
        }

        public bool Initialize(DesignCodeCountry designCode, int directionOfZAxis, string projectTitle, int groupDivisor) {
            var dcProvider = DesignCodeProvider.Create(designCode);
            bool success = _cdbInitializer.Initialize(dcProvider, ToGravityDirectionEnum(directionOfZAxis), projectTitle, groupDivisor);

            return success;
        }

        public bool StartAdvancedDialog(IntPtr hWnd) {
            // A zero handle falls back to the Revit main window, so the dialog still gets an
            // owner.
            if (hWnd == IntPtr.Zero) {
                hWnd = Application.Instance.RevitUIApplication.MainWindowHandle;
            }

            var sysDlg = new SystemDialog();
            return sysDlg.execute(@".sdb", _cdb.Index, hWnd);
        }

        private GravityDirectionEnum ToGravityDirectionEnum(int directionOfZAxis) {
            // Any value other than 0, not only 1, maps to AxisZ.
            return directionOfZAxis == 0 ? GravityDirectionEnum.AxisY : GravityDirectionEnum.AxisZ;
        }
    }
}

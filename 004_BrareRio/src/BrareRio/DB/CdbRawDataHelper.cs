/*
 * Reads a record's raw bytes by forwarding to the overload with null as fourth argument.
 */
using std;
using Autodesk.Revit.UI;

namespace BrareRio.DB
{
public partial class CdbRawDataHelper
{
public static byte[] readRawDataFromCDB(ICdb cdb, int kwh, int kwl)
{
	return readRawDataFromCDB(cdb, kwh, kwl, null);
}


}
}

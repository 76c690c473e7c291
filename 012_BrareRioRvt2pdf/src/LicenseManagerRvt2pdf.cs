namespace BrareRio.Revit.Entitlement
{
    /// <summary>
    /// Licence managers of the 3D PDF export: each edition is licensed through the app-store
    /// licence manager under its own app id and name, so its licence file, lock code and licence
    /// information are its own.
    /// </summary>
    public static class LicenseManagerRvt2pdf
    {
        private const string c_appId3dPdfExport2017 = "BrareRio.Rvt2pdf.3dPdfExport2017";
        private const string c_appName3dPdfExport2017 = "BrareRio 3D PDF Export 2017";

        public static LicenseManager createFor3dPdfExport2017()
        {
            return new LicenseManager(c_appId3dPdfExport2017, c_appName3dPdfExport2017);
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService.ExternalServices): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.ExternalService
{
    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("c1e6a3b0-0000-4d3c-9d3c-000000000d3c"));
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService.IExternalServer): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.ExternalService
{
    public interface IExternalServer
    {
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetName();
        string GetVendorId();
        string GetDescription();
    }
}

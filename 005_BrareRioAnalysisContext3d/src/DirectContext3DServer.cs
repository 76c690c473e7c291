/*
 * Plugs the add-in's scene graph into Revit's DirectContext3D service so Revit can draw custom
 * graphics in its views. Register adds the server to the multi-server service and appends its id
 * to the active list, and UnRegister undoes both steps. For each view, CanExecute, GetBoundingBox
 * and RenderScene consult the shared Context3d for up to three scenes: a global one, one for the
 * view's document and one for the view itself. A view with none of them is skipped. The scenes
 * that are present are merged into one box and drawn in global, document, view order.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;


namespace BrareRio.Analysis.Context3d
{
    public class DirectContext3DServer : IDirectContext3DServer
    {
        /// <summary>
        /// Source of all scenes this server reports; it is passed in, not created here, and
        /// assigned only in the constructor.
        /// </summary>
        Context3d _context = null;
        /// <summary>
        /// The same id is used to activate, deactivate and identify this server to the service.
        /// </summary>
        Guid _guid;

        public DirectContext3DServer(Context3d context3D, Guid guid)
        {
            _context = context3D;
            _guid = guid;
        }

        public void Register()
        {
            // Fetched as a MultiServerService so several servers can be active at once; the
            // current active ids are read back and kept, and this id is appended rather than
            // replacing them.
            using (MultiServerService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) as MultiServerService)
            {
                service.AddServer(this);
                IList<Guid> ids = service.GetActiveServerIds();
                ids.Add(_guid);
                service.SetActiveServers(ids);
            }
        }

        public void UnRegister()
        {
            using (MultiServerService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) as MultiServerService)
            {
                // Reverses Register in the opposite order: the id is deactivated first and the
                // server removed after, while other servers' ids stay active.
                IList<Guid> ids = service.GetActiveServerIds();
                ids.Remove(_guid);
                service.SetActiveServers(ids);
                service.RemoveServer(_guid);
            }
        }
        public string GetApplicationId()
        {
            return "";
        }

        public string GetDescription()
        {
            return "DirectContext3DServer for BrareRio Analysis and Design";
        }

        public string GetName()
        {
            return "BrareRio Analysis and Design DC3D server";
        }

        public Guid GetServerId()
        {
            return _guid;
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetSourceId()
        {
            return "";
        }

        public string GetVendorId()
        {
            return "BrareRio";
        }

        public bool CanExecute(View dBView)
        {
            // Guarding here means the scene lookups below are never reached with a deleted view or
            // a closed document.
            if (dBView == null || !dBView.IsValidObject)
            {
                return false;
            }

            Document document = dBView.Document;
            if (document == null || !document.IsValidObject)
            {
                return false;
            }
            // Any one of the three scenes is enough for the server to take part in this view.
            return (_context.HasGlobalScene() || _context.HasDocumentScene(document) || _context.HasViewScene(dBView));
        }

        public Outline GetBoundingBox(View dBView)
        {
            if (dBView == null || !dBView.IsValidObject)
            {
                return null;
            }

            Document document = dBView.Document;
            if (document == null || !document.IsValidObject)
            {
                return null;
            }

            // Collects up to three boxes; a scene with nothing to bound gives null, which the loop
            // below skips.
            List<Outline> boudingBoxes = new List<Outline>();
            if (_context.HasGlobalScene())
            {
                Scene globalScene = _context.GetGlobalScene();
                boudingBoxes.Add(globalScene.GetBoundingBox());
            }
            if (_context.HasDocumentScene(document))
            {
                Scene documentScene = _context.GetDocumentScene(document);
                boudingBoxes.Add(documentScene.GetBoundingBox());
            }
            if (_context.HasViewScene(dBView))
            {
                Scene viewScene = _context.GetViewScene(dBView);
                boudingBoxes.Add(viewScene.GetBoundingBox());
            }

            // The first non-null box becomes the start and the other boxes' corners are added to
            // it, so null comes back only when every scene box is null.
            Outline bouding = null;
            foreach (Outline b in boudingBoxes)
            {
                if (b == null)
                {
                    continue;
                }
                if (bouding == null)
                {
                    bouding = b;
                    continue;
                }
                bouding.AddPoint(b.MinimumPoint);
                bouding.AddPoint(b.MaximumPoint);
            }
            return bouding;
        }

        public void RenderScene(View dBView, DisplayStyle displayStyle)
        {
            if (dBView == null || !dBView.IsValidObject)
            {
                return;
            }

            Document document = dBView.Document;
            if (document == null || !document.IsValidObject)
            {
                return;
            }

            // Scenes are drawn global, then document, then view, so the view scene is drawn last.
            if (_context.HasGlobalScene())
            {
                Scene globalScene = _context.GetGlobalScene();
                globalScene.Draw();
            }
            if (_context.HasDocumentScene(document))
            {
                Scene documentScene = _context.GetDocumentScene(document);
                documentScene.Draw();
            }
            if (_context.HasViewScene(dBView))
            {
                Scene viewScene = _context.GetViewScene(dBView);
                viewScene.Draw();
            }
        }

        /// <summary>
        /// Returning true asks Revit to call this server in its transparent render pass as well.
        /// </summary>
        public bool UseInTransparentPass(View dBView)
        {
            return true;
        }

        public bool UsesHandles()
        {
            return false;
        }
    }
}

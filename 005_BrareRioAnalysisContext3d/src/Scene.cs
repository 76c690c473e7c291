/*
 * Holds one scene's top-level drawables by name and routes insertion, lookup, removal, bounds and
 * drawing through their trees. Roots live in a dictionary keyed by each drawable's Name, so root
 * names are unique. Deeper drawables are reached through each root's own Get and Remove.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Autodesk.Revit.DB.DirectContext3D;


namespace BrareRio.Analysis.Context3d
{
    public class Scene
    {
        Dictionary<string, Drawable> _rootList = new Dictionary<string, Drawable>();

        /// <summary>
        /// name picks the parent: null makes the drawable a root, otherwise it joins the named
        /// drawable anywhere in the scene and fails when none is found or the parent is a leaf.
        /// Unnamed drawables are refused, and name clashes are checked only among roots.
        /// </summary>
        public bool Add(Drawable drawable, string name = null)
        {
            if(string.IsNullOrWhiteSpace(drawable.Name))
            {
                return false;
            }
            if(name == null)
            {
                if (_rootList.ContainsKey(drawable.Name))
                {
                    return false;
                }

                _rootList.Add(drawable.Name, drawable);
                return true;
            }
            Drawable parent = GetDrawable(name);
            if(parent == null)
            {
                return false;
            }
            return parent.Add(drawable);
        }

        public Drawable GetDrawable(string name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // Roots match first; only then is each root's tree searched.
            if (_rootList.ContainsKey(name))
            {
                return _rootList[name];
            }
            foreach(KeyValuePair<string, Drawable> d in _rootList)
            {
                Drawable drawable = d.Value.Get(name);
                if(drawable != null)
                {
                    return drawable;
                }
            }
            return null;
        }

        public bool Remove(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            if (_rootList.ContainsKey(name))
            {
                // A removed root is unlinked without being disposed.
                _rootList.Remove(name);
                return true;
            }
            foreach (KeyValuePair<string, Drawable> d in _rootList)
            {
                bool removed = d.Value.Remove(name);
                if(removed)
                {
                    return true;
                }
            }
            return false;
        }



        public Outline GetBoundingBox()
        {
            if (_rootList.Any() == false)
            {
                return null;
            }
            // Roots' boxes are unioned as they are, since with no parent transform each is already
            // in scene coordinates.
            Outline bounding = null;
            foreach (KeyValuePair<string, Drawable> d in _rootList)
            {
                Outline o = d.Value.GetBoundingBox();
                if(o == null)
                {
                    continue;
                }
                if(bounding == null)
                {
                    bounding = o;
                    continue;
                }
                bounding.AddPoint(o.MinimumPoint);
                bounding.AddPoint(o.MaximumPoint);
            }
            return bounding;
        }

        public void Draw()
        {
            if (_rootList.Any() == false)
            {
                return;
            }

            foreach (KeyValuePair<string, Drawable> d in _rootList)
            {
                if(DrawContext.IsInterrupted())
                {
                    return;
                }
                // Roots get no colors and no parent transform, so each starts from its own local
                // transform.
                d.Value.Draw();
            }
        }

        /// <summary>
        /// Disposes every root's tree and empties the scene, which can be filled again afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, Drawable> d in _rootList)
            {
                d.Value.Dispose();
            }
            _rootList.Clear();
        }
    }
}

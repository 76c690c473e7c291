/*
 * Keeps one shared registry of Scene objects at three levels: a single global scene, one scene per
 * document and one scene per view. It registers its DirectContext3DServer when the first scene of
 * any level is created, and unregisters it once the last one is disposed. Each Get method returns
 * the stored scene or creates and stores a new one. The Remove and CleanUp methods dispose scenes
 * before dropping them, and then check whether any scene remains. Documents are keyed by their
 * GetHashCode value, and views by that value paired with the view's UniqueId. A second lazily
 * created singleton caches one RenderFont per built-in font value.
 */
namespace BrareRio.Analysis.Context3d
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Helper to create global scene for global display servers.
    /// </summary>
    public class Context3d
    {
        /// <summary>
        /// Created on the first read of Instance; the private constructor keeps every caller on
        /// this one object.
        /// </summary>
        private static Context3d                                 _instance;
        /// <summary>
        /// Built once with this registry and a fixed Guid; it is registered and unregistered only
        /// by the scene methods below.
        /// </summary>
        private        DirectContext3DServer                     _context3dServer;
        private        Scene                                     _globalScene;
        private        Dictionary<int, Scene>                    _docScenes;
        /// <summary>
        /// The document hash is part of the key, so views with the same UniqueId in two documents
        /// get separate scenes.
        /// </summary>
        private        Dictionary<(int, string), Scene> _viewScenes;

        public static Context3d Instance => _instance ?? ( _instance = new Context3d() );

        private Context3d()
        {
            Guid guid = new Guid("61F13A86-58F0-4C7C-AF66-FA15068905DD");
            _context3dServer = new DirectContext3DServer(this, guid);

            _docScenes = new Dictionary<int, Scene>();
            _viewScenes = new Dictionary<(int DocHashCode, string UniqueId), Scene>();
        }

        /// <summary>
        /// Drives every register and unregister decision. For example, with an empty registry the
        /// first GetDocumentScene call sees false and registers, while a second document's call
        /// sees true and skips it.
        /// </summary>
        private Boolean anyScene()
        {
            return _globalScene != null || _docScenes.Any() || _viewScenes.Any();
        }

        public Boolean HasGlobalScene() => _globalScene != null;

        public Boolean HasDocumentScene(Document doc)
        {
            int docHashCode = doc.GetHashCode();
            return _docScenes.ContainsKey(docHashCode);
        }

        public Boolean HasViewScene(View view)
        {
            // Builds the same (document hash, UniqueId) key that GetViewScene and RemoveViewScene
            // use.
            int                   docHashCode = view.Document.GetHashCode();
            String                uniqueId    = view.UniqueId;
            (int DocHashCode, string UniqueId) key = (docHashCode, uniqueId);
            return _viewScenes.ContainsKey(key);
        }

        /// <summary>
        /// Provides a scene that can be used for application wide commands.
        /// The <see cref="Scene"/> is used until it is disposed.
        /// </summary>
        public Scene GetGlobalScene()
        {
            if ( _globalScene == null )
            {
                // Checked before the new scene is stored, so registration happens only on the step
                // from zero scenes to one.
                if ( !anyScene() )
                {
                    _context3dServer.Register();
                }
                _globalScene  = new Scene();
            }
            return _globalScene;
        }

        public Scene GetDocumentScene(Document doc)
        {
            int docHashCode = doc.GetHashCode();

            // A repeated call for the same document returns the stored scene and never registers a
            // second time.
            if ( _docScenes.ContainsKey(docHashCode) )
            {
                return _docScenes[docHashCode];
            }

            // Checked before the Add below, because afterwards anyScene would always be true.
            if ( !anyScene() )
            {
                _context3dServer.Register();
            }

            Scene scene = new Scene();
            _docScenes.Add(docHashCode, scene);
            return scene;
        }

        public Scene GetViewScene(View view)
        {
            int    docHashCode = view.Document.GetHashCode();
            String uniqueId    = view.UniqueId;
            (int DocHashCode, string UniqueId) key = (docHashCode, uniqueId);

            if ( _viewScenes.ContainsKey(key) )
            {
                return _viewScenes[key];
            }

            // Same zero-to-one registration rule as the global and document scenes.
            if ( !anyScene() )
            {
                _context3dServer.Register();
            }

            Scene scene = new Scene();
            _viewScenes.Add(key, scene);
            return scene;
        }

        public void RemoveGlobalScene()
        {
            if ( _globalScene != null )
            {
                // The field is cleared before anyScene runs, so the server is unregistered only
                // when the global scene was the last scene left.
                _globalScene.Dispose();
                _globalScene = null;  
                if ( !anyScene() )
                {
                    _context3dServer.UnRegister();
                }
            }
        }

        public void RemoveDocumentScene(Document doc)
        {
            int docHashCode = doc.GetHashCode();

            // Removing a document with no stored scene does nothing and leaves registration
            // unchanged.
            if ( _docScenes.ContainsKey(docHashCode) )
            {
                Scene scene = _docScenes[docHashCode];

                scene.Dispose();
                _docScenes.Remove(docHashCode);

                if ( !anyScene() )
                {
                    _context3dServer.UnRegister();
                }
            }
        }

        public void RemoveViewScene(View view)
        {
            int    docHashCode = view.Document.GetHashCode();
            String uniqueId    = view.UniqueId;
            (int DocHashCode, string UniqueId) key = (docHashCode, uniqueId);

            if ( _viewScenes.ContainsKey(key) )
            {
                Scene scene = _viewScenes[key];

                scene.Dispose();
                // The entry is removed before the check below, so this view's own scene no longer
                // counts.
                _viewScenes.Remove(key);

                if ( !anyScene() )
                {
                    _context3dServer.UnRegister();
                }
            }
        }

        /// <summary>
        /// Disposes every scene at all three levels and then unregisters. It returns early when
        /// nothing is stored, so UnRegister is not reached on an empty registry.
        /// </summary>
        public void CleanUp()
        {
            if ( !anyScene() )
            {
                return;
            }

            if ( _globalScene != null )
            {
                _globalScene.Dispose();
                _globalScene = null;
            }
            if ( _docScenes.Any() )
            {
                foreach ( KeyValuePair<Int32, Scene> kvp in _docScenes )
                {
                    kvp.Value.Dispose();
                }

                _docScenes.Clear();
            }
            if ( _viewScenes.Any() )
            {
                foreach ( KeyValuePair<(Int32, String), Scene> kvp in _viewScenes )
                {
                    kvp.Value.Dispose();
                }

                _viewScenes.Clear();
            }

            // Runs without a check because an earlier step of this method saw at least one scene,
            // and all of them have now been cleared.
            _context3dServer.UnRegister();
        }

        public void CleanUp(Document doc)
        {
            int docHashCode = doc.GetHashCode();

            if ( _docScenes.Any() )
            {
                if ( _docScenes.TryGetValue(docHashCode, out Scene docScene) )
                {
                    docScene.Dispose();
                    _docScenes.Remove(docHashCode);
                }
            }

            if ( _viewScenes.Any() )
            {
                // Keys are collected first and removed after the loop, because removing entries
                // from a Dictionary while enumerating it throws InvalidOperationException.
                List<(Int32, String)> viewsToRemove = new List<(Int32, String)>();
                foreach ( KeyValuePair<(Int32, String), Scene> kvp in _viewScenes )
                {
                    // Matches views by document hash only, so all of this document's view scenes
                    // go along with its document scene.
                    if ( kvp.Key.Item1 == docHashCode )
                    {
                        kvp.Value.Dispose();
                        viewsToRemove.Add((docHashCode, kvp.Key.Item2));
                    }
                }

                foreach ( (Int32, String) key in viewsToRemove )
                {
                    _viewScenes.Remove(key);
                }
            }

            // Unregisters when no scene of any level remains after this document's scenes are
            // removed.
            if ( !anyScene() )
            {
                _context3dServer.UnRegister();
            }
        }
    }

    /// <summary>
    /// Helper to create RenderFont instances.
    /// </summary>
    public class FontServer
    {
        private static FontServer                             _instance;
        private        Dictionary<BuildInFonts, RenderFont> _availableFonts = new Dictionary<BuildInFonts, RenderFont>();

        public static FontServer Instance => _instance ?? ( _instance = new FontServer() );

        private FontServer()
        {
        }

        /// <summary>
        /// The first request for a font creates a RenderFont with two null arguments and caches it;
        /// later requests return that same instance.
        /// </summary>
        public RenderFont Get(BuildInFonts font)
        {
            if ( !_availableFonts.ContainsKey(font) )
            {
                RenderFont renderFont = new RenderFont(font, null, null);
                _availableFonts.Add(font, renderFont);
            }

            return _availableFonts[font];
        }
    }
}

/*
 * Reads, edits and writes the column, beam and slab design result presets ("echo sets") stored in
 * a Revit document. The List methods read stored presets of one kind and fall back to built-in
 * defaults when none can be read. The Edit methods open a modal WPF dialog on a single preset. The
 * Update methods write back a whole edited list. Writing creates or updates every listed preset
 * and deletes stored presets missing from the list. On renames and deletions it also rewrites the
 * preset names held by the design items of the matching kind, so items keep pointing at a preset
 * that exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    public class DesignResultPresetManagement : IDesignResultPresetManagement
    {
        #region Ctor
        /// <summary>
        /// The document is required and is both the read source and the write target. The parent
        /// window may be null; it only becomes the owner of the edit dialogs.
        /// </summary>
        public DesignResultPresetManagement( System.Windows.Window parent, Document doc )
        {
            _doc     = doc ?? throw new ArgumentNullException( "doc", "No Revit Document assigned!" );
            _parent  = parent;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Read all existing desgin presets from document
        /// </summary>
        public IEnumerable<IDesignEchoSet> ListColumnDesignResultPresets()
        {
            var echosets = new List<ColumnDesignEchoSet>();

            // A failed read is asserted and logged but not rethrown, so the caller still gets a
            // usable list.
            try
            {
                echosets.AddRange( BrareRio.DBUtils.StorableDataHelper<ColumnDesignEchoSet>.Read( _doc ) );
            }
            catch( Exception exception )
            {
                string msg = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", exception.Message, exception.Source, exception.StackTrace );
                Debug.rvt_assert( false, msg );
                Application.Instance.logError( msg );
            }
            
            // Both "nothing stored yet" and "read failed" end here, and in both cases the defaults
            // are shown instead.
            if( echosets.Count == 0 )
            {
                echosets.AddRange( ColumnDesignEchoSet.CreateDefaultPresets() );
            }

            // Returns a new list typed as the interface, so the Update methods later receive the
            // same concrete column instances through Cast.
            return echosets.Cast<IDesignEchoSet>().ToList();
        }

        /// <summary>
        /// Same read, log and default flow as the column variant, for beam presets.
        /// </summary>
        public IEnumerable<IDesignEchoSet> ListBeamDesignResultPresets()
        {
            var echosets = new List<BeamDesignEchoSet>();

            try
            {
                echosets.AddRange( BrareRio.DBUtils.StorableDataHelper<BeamDesignEchoSet>.Read( _doc ) );
            }
            catch( Exception exception )
            {
                string msg = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", exception.Message, exception.Source, exception.StackTrace );
                Debug.rvt_assert( false, msg );
                Application.Instance.logError( msg );
            }

            if( echosets.Count == 0 )
            {
                echosets.AddRange( BeamDesignEchoSet.CreateDefaultPresets() );
            }

            return echosets.Cast<IDesignEchoSet>().ToList();
        }

        /// <summary>
        /// Same flow for slab presets.
        /// </summary>
        public IEnumerable<IDesignEchoSet> ListSlabDesignResultPresets()
        {
            var echosets = new List<SlabDesignEchoSet>();

            try
            {
                echosets.AddRange( BrareRio.DBUtils.StorableDataHelper<SlabDesignEchoSet>.Read( _doc ) );
            }
            catch( Exception exception )
            {
                string msg = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", exception.Message, exception.Source, exception.StackTrace );
                Debug.rvt_assert( false, msg );
                Application.Instance.logError( msg );
            }

            if( echosets.Count == 0 )
            {
                echosets.AddRange( SlabDesignEchoSet.CreateDefaultPresets() );
            }

            return echosets.Cast<IDesignEchoSet>().ToList();
        }
        /// <summary>
        /// Edit specified echoset
        /// </summary>
        /// <param name="echoSet">instance holding the echo data</param>
        public Boolean EditColumnDesignEchoSet( IDesignEchoSet echoSet )
        {
            // A preset of another kind is rejected with false, and no dialog is shown.
            if( !( echoSet is ColumnDesignEchoSet ) )
                return false;

            //create dialog data
            var dlgData = echoSet.CreateDlgData() as Analysis.UI.ColumnDesignEchoSetDlg.EchoSet;

            // The dialog works on dlgData, not on the preset itself. Cancelling therefore leaves
            // echoSet untouched.
            var view  = new Analysis.UI.ColumnDesignEchoSetDlg( dlgData )
            {
                Owner = _parent
            };
            BrareRio.WPF.WindowPlacingManager.Instance.Manage(view);

            // ShowDialog returns a nullable bool, and only an explicit true counts as
            // confirmation. Both false and null return false without calling Set.
            if( ( view.ShowDialog() == true ) == true )
            {
                echoSet.Set( dlgData );

                return true;
            }
            return false;
        }

        public Boolean EditBeamDesignEchoSet( IDesignEchoSet echoSet )
        {
            if( !( echoSet is BeamDesignEchoSet ) )
                return false;

            //create dialog data
            var dlgData = echoSet.CreateDlgData() as Analysis.UI.BeamDesignEchoSetDlg.EchoSet;

            // Mirrors the column edit flow with the beam dialog and its EchoSet data type.
            var view  = new Analysis.UI.BeamDesignEchoSetDlg( dlgData )
            {
                Owner = _parent
            };
            BrareRio.WPF.WindowPlacingManager.Instance.Manage( view );

            if( ( view.ShowDialog() == true ) == true )
            {
                echoSet.Set( dlgData );

                return true;
            }
            return false;
        }

        public Boolean EditSlabDesignEchoSet( IDesignEchoSet echoSet )
        {
            if( !( echoSet is SlabDesignEchoSet ) )
                return false;

            //create dialog data
            var dlgData = echoSet.CreateDlgData() as Analysis.UI.SlabDesignResultContent;

            // The slab dialog takes SlabDesignResultContent as its data rather than a nested
            // EchoSet type.
            var view  = new Analysis.UI.SlabDesignEchoSetDlg( dlgData )
            {
                Owner = _parent
            };
            BrareRio.WPF.WindowPlacingManager.Instance.Manage( view );

            if( ( view.ShowDialog() == true ) == true )
            {
                echoSet.Set( dlgData );

                return true;
            }
            return false;
        }

        /// <summary>
        /// Write all echoset data, <paramref name="echosets"/> is a list of arbitary echoset, which may be changed by user actions in UI
        /// </summary>
        /// <param name="echosets">List of echosets, which may contain changes by user actions in UI</param>
        public Boolean UpdateColumnDesignEchoSets( IEnumerable<IDesignEchoSet> echosets )
        {
            // A null list is refused before the generic update, which would otherwise fail on
            // Cast.
            if( echosets == null )
            {
                return false;
            }

            return UpdateDesignEchoSets<ColumnDesignEchoSet, ColumnDesignItem>( echosets );
        }

        public Boolean UpdateBeamDesignEchoSets( IEnumerable<IDesignEchoSet> echosets )
        {
            if( echosets == null )
            {
                return false;
            }

            return UpdateDesignEchoSets<BeamDesignEchoSet, BeamDesignItem>( echosets );
        }

        public Boolean UpdateSlabDesignEchoSets( IEnumerable<IDesignEchoSet> echosets )
        {
            if( echosets == null )
            {
                return false;
            }

            return UpdateDesignEchoSets<SlabDesignEchoSet, SlabDesignItem>( echosets ); 
        }

        /// <summary>
        /// T is the stored preset type and U the design item type whose preset names must stay in
        /// step. Every element of echosets must be a T, or Cast throws when the list is built.
        /// </summary>
        private bool UpdateDesignEchoSets<T, U>( IEnumerable<IDesignEchoSet> echosets ) 
            where T : class, IDesignEchoSet, BrareRio.DBUtils.IStorableData, new()
            where U : DesignItemBase, new()
        {
            #region list for designEchoSets from the caller
            var list_desEchoSets = echosets.Cast<T>().ToList();
            // With an empty list nothing is written or deleted, so stored presets are never all
            // wiped by one call.
            if( list_desEchoSets.Count == 0 )
            {
                return false;
            }
            #endregion

            #region update all design echoSets
            bool result = false;

            #region read all echoSets from document
            // Snapshot of the stored state before any write. The ElementId-to-Name map lets
            // renames be detected by comparison. Two stored presets with the same ElementId would
            // make Add throw.
            List<T> documentEchoSets = BrareRio.DBUtils.StorableDataHelper<T>.Read( _doc );

            Dictionary<int, string> echosetsDict0 = new Dictionary<int, string>();
            documentEchoSets.ForEach( i => echosetsDict0.Add( i.ElementId, i.Name ) );
            #endregion

            #region change preset name at all corresponding design items if exists
            // Fetched once; ReplaceOutputPresetName changes these items directly in both loops
            // below.
            List<U> designItems = AnalysisDesignManager.Instance.GetTypedDesignItems<U>();
            #endregion

            //create or update given echosets
            foreach( var v in list_desEchoSets )
            {
                var id = v.ElementId;
                // Example: stored id 7 is named "A" and the incoming id 7 is named "B". If no
                // incoming preset is still called "A", every item using "A" is switched to "B".
                // New presets (id not above 0 or not yet stored) skip this step.
                if( id > 0 && echosetsDict0.ContainsKey( id ) && v.Name != echosetsDict0[id] )
                {
                    if( ( echosets.FirstOrDefault( i => i.Name == echosetsDict0[id] ) ) == null )
                    {
                        //change all preset name to new one
                        foreach( U item in designItems )
                        {
                            item.ReplaceOutputPresetName( echosetsDict0[id], v.Name );
                        }
                    }
                } 
                // result becomes true if any write or delete reports true, so false means nothing
                // changed.
                result |= BrareRio.DBUtils.StorableDataHelper<T>.WriteConditionally( _doc, v );
            }

            
            //list all echoSet in document, which is not in given list
            //delete it from document AND all corresponding design items will be adapted!
            String standard = list_desEchoSets.First().GetDefaultPresetNames().First();
            // Fallback target for items whose preset is deleted. It is the first default name of
            // this preset kind if such a preset is in the list, otherwise the first preset in the
            // list. The list is known to be non-empty here.
            var standardPreset = echosets.FirstOrDefault( p => p.Name == standard );
            if( standardPreset == null )
            {
                // Get first preset in list. 
                standardPreset = echosets.First()
                    ?? throw new Exception( "There has to be always one item in list!" );
            }

            // Deletion pass: a stored preset whose ElementId matches no incoming preset was
            // removed in the UI.
            foreach( var echoset in documentEchoSets )
            {
                bool bNoFoundInList = false;
                foreach( var v in list_desEchoSets )
                {
                    // bNoFoundInList ends true when a matching ElementId was found, and the loop
                    // stops there.
                    bNoFoundInList = ( v.ElementId == echoset.ElementId );
                    if( bNoFoundInList )
                    {
                        break;
                    }
                }

                if( !bNoFoundInList )
                {
                    // Items are only reassigned when no incoming preset still carries the deleted
                    // name. Example: deleting "C" moves its items to the standard preset's name.
                    if( ( echosets.FirstOrDefault( i => i.Name == echoset.Name ) ) == null )
                    {                                                
                        // all items using this echoSet have to be set to the standard one!
                        foreach( U item in designItems )
                        {
                            item.ReplaceOutputPresetName( echoset.Name, standardPreset.Name );
                        }
                    }
                    result |= BrareRio.DBUtils.StorableDataHelper<T>.Delete( _doc, echoset );
                }
            }
            #endregion

            return result;
        }//UpdateEchoSets
        #endregion
        #region private data
        /// <summary>
        /// Revit document that every read, write and delete in this class targets.
        /// </summary>
        Document _doc;
        #endregion
        /// <summary>
        /// Owner assigned to each edit dialog.
        /// </summary>
        readonly System.Windows.Window _parent;
    }
}

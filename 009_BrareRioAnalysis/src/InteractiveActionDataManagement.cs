using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The actions of the project resources dialog's database: listed from the database and edited
    /// in the native load case manager, as the action mapping dialog does.
    /// </summary>
    public class InteractiveActionDataManagement : IActionsManagement
    {
        ICdb _cdb;
        Window _parent;
        Autodesk.Revit.DB.Document _doc;

        public InteractiveActionDataManagement(Window parent, ICdb cdb, Autodesk.Revit.DB.Document doc)
        {
            _parent = parent;
            _cdb = cdb;
            _doc = doc;
        }

        /// <summary>The actions by their key: name (short id), title and key number; empty without a database.</summary>
        public IEnumerable<(string Name, string Comment, int Number)> ListActions()
        {
            if (_cdb == null || _cdb.Index <= 0)
                return new List<(string, string, int)>();
            return CdbActionHelper.getActions(_cdb)
                .Select(a => (a.Id, a.Title, CdbActionHelper.createKwlFromName(a.Id)))
                .ToList();
        }

        /// <summary>Opens the load case manager on the database; false without a database or window.</summary>
        public bool EditActions()
        {
            if (_cdb == null || _cdb.Index <= 0 || _parent == null)
                return false;
            IntPtr hWnd = new WindowInteropHelper(_parent).EnsureHandle();
            NativeActionDialogs.OpenLoadCaseManger(hWnd, _cdb.Index);
            _cdb.flush();
            return true;
        }
    }
}

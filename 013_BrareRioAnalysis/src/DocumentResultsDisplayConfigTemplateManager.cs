/*
 * Keeps an in-memory pool of results-display templates for a Revit document. The pool holds the
 * built-in templates first, followed by templates stored in the document. Initialize rebuilds the
 * pool from both sources, and GetTemplates fills it with built-ins only when nothing has filled it
 * yet. SaveTemplate and DeleteTemplate change the pool first, then push the change into the active
 * document through Application.Instance.executeInRevitContext callbacks. WriteTemplates stores
 * only templates that are not built-in.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
    public class DocumentResultsDisplayConfigTemplateManager : IResultsDisplayConfigTemplateManager
    {
        private List<ResultsDisplayConfigTemplate> _templatePool;

        public void Initialize(Document doc)
        {
            // On the first call a new list is created. Later calls clear and refill the same list
            // instance, so enumerables already handed out by GetTemplates see the refreshed
            // contents.
            if (_templatePool == null)
                _templatePool = new List<ResultsDisplayConfigTemplate>(ResultsDisplayConfigTemplate.GetBuiltInTemplates());
            else
            {
                _templatePool.Clear();
                _templatePool.AddRange(ResultsDisplayConfigTemplate.GetBuiltInTemplates());
            }
            // Stored templates are appended after the built-ins without checking names. Because
            // lookups use FirstOrDefault, a built-in template shadows a stored one with the same
            // name.
            _templatePool.AddRange(StorableDataHelper<ResultsDisplayConfigTemplate>.Read(doc));
        }

        public IEnumerable<ResultsDisplayConfigTemplate> GetTemplates()
        {
            if (_templatePool == null)
                _templatePool = new List<ResultsDisplayConfigTemplate>(ResultsDisplayConfigTemplate.GetBuiltInTemplates());
            return _templatePool.AsEnumerable();
        }

        public ResultsDisplayConfigTemplate GetTemplate(string name)
        {
            if (_templatePool == null) return null;
            if (string.IsNullOrWhiteSpace(name)) return null;
            // The first match in pool order wins, so built-ins are found before stored templates.
            // A null pool or a blank name gives null.
            return _templatePool.FirstOrDefault(t => string.Compare(t.Name, name) == 0);
        }

        public bool SaveTemplate(string name, ResultsDisplayConfigContentDlgData tmplData)
        {
            if (string.IsNullOrWhiteSpace(name) || tmplData == null) return false;
            // An existing template is overwritten in place. If it is built-in, the new data lives
            // only in memory, because WriteTemplates skips built-ins.
            var tmpl = _templatePool.FirstOrDefault(t => t.Name == name);
            if (tmpl != null)
                tmpl.Data.SetData(tmplData);
            else
            {
                tmpl = ResultsDisplayConfigTemplate.Create(name);
                tmpl.Data.SetData(tmplData);
                // A new template is saved with no system or case selected (-1) and an empty
                // load-case list, whatever the dialog data held.
                tmpl.Data.SelectedSystemIndex = -1;
                tmpl.Data.SelectedLoadCaseIndex = -1;
                tmpl.Data.LoadCases.Clear();
                _templatePool.Add(tmpl);
            }
            WriteTemplates();
            return true;
        }

        public bool DeleteTemplate(string name)
        {
            // A blank name counts as success. A name that is not in the pool returns false.
            if (string.IsNullOrWhiteSpace(name)) return true;
            var templ = _templatePool.FirstOrDefault(t => t.Name == name);
            if (templ != null)
            {
                if (templ.IsBuiltInTemplate)
                {
                    return false;//do not delete standard template
                }
                else
                {
                    _templatePool.Remove(templ);
                    // The template leaves the pool at once. Deleting it from the document happens
                    // later, inside the Revit-context callback, which uses the captured template.
                    Application.Instance.executeInRevitContext(delegate (UIApplication app, object data)
                    {
                        Document doc = app.ActiveUIDocument.Document;
                        StorableDataHelper<ResultsDisplayConfigTemplate>.Delete(doc, templ);
                    }, null);
                    return true;
                }
            }
            return false;
        }

        public void WriteTemplates()
        {
            Application.Instance.executeInRevitContext(delegate (UIApplication app, object data)
            {
                Document doc = app.ActiveUIDocument.Document;
                var lst = _templatePool.Where(t => !t.IsBuiltInTemplate).ToList();
                // When no user templates remain, Write is not called at all.
                if (lst.Count > 0)
                    StorableDataHelper<ResultsDisplayConfigTemplate>.Write(doc, lst);
            }, null);
        }
    }
}

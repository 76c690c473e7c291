using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>One ResultsDisplayWorker per open document, made on first use.</summary>
    public class ResultsDisplayWorkers
    {
        public static ResultsDisplayWorkers Instance { get; } = new ResultsDisplayWorkers();

        private readonly Dictionary<Document, ResultsDisplayWorker> _workers = new Dictionary<Document, ResultsDisplayWorker>();

        public ResultsDisplayWorker GetWorkerForDoc(Document doc)
        {
            if (!_workers.TryGetValue(doc, out var worker))
            {
                worker = new ResultsDisplayWorker(doc);
                _workers.Add(doc, worker);
            }
            return worker;
        }
    }
}

/*
 * Lists actions as name, comment and number tuples, and edits them.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    public interface IActionsManagement
    {
        IEnumerable<(string Name, string Comment, int Number)> ListActions();

        bool EditActions();

    }
}

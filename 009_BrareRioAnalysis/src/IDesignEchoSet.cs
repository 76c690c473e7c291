/*
 * A named set tied to one DesignCategory that deep-copies itself under a new name and exchanges
 * dialog data as object.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    public interface IDesignEchoSet
    {
        string Name { get; set; }

        DesignCategory DesignCategory { get; }

        IDesignEchoSet DeepCopy(string new_name);

        object CreateDlgData();

        void Set(object _dlgData);

        IEnumerable<string> GetDefaultPresetNames();
        
    }
}

// Stand-in for Dynamo (Autodesk.DesignScript.Runtime.MultiReturnAttribute): not Dynamo's code, written from the nodes' use.
using System;
using System.Collections.Generic;

namespace Autodesk.DesignScript.Runtime
{
    /// <summary>Names the output ports of a node that returns a dictionary: one port per key.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(params string[] keys)
        {
            ReturnKeys = new List<string>(keys);
        }

        public IEnumerable<string> ReturnKeys { get; }
    }
}

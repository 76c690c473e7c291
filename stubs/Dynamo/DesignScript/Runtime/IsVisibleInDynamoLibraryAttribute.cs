// Stand-in for Dynamo (Autodesk.DesignScript.Runtime.IsVisibleInDynamoLibraryAttribute): not Dynamo's code, written from the nodes' use.
using System;

namespace Autodesk.DesignScript.Runtime
{
    /// <summary>Marks whether a class or member is shown as a node in the Dynamo library.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible)
        {
            Visible = visible;
        }

        public bool Visible { get; }
    }
}

/*
 * Holds the action number and action type kept with a load case; it is serializable and stored
 * under Key, and SetDefaults gives both fields their initial values before stored data is read.
 */
using System;
using System.Xaml;
using System.Resources;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis {
    [Serializable()]
    public class LoadCombinationSupplement {
        public static string Key { get { return "ELBENOR_LOADCASE_PROPS"; } }

        [System.Runtime.Serialization.OnDeserializing]
        private void SetDefaults(System.Runtime.Serialization.StreamingContext sc) {
            BrareRio_Id = 0;
            ActionType = CombinationRule.ActionTypeEnum.Ultimate;
        }

        public int BrareRio_Id = 0;                 // The BrareRio action number
        public CombinationRule.ActionTypeEnum ActionType = CombinationRule.ActionTypeEnum.Ultimate;
    }
}

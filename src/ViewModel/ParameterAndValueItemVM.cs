/*
 * Wraps a Revit parameter as a display row, with the name in Text1, the value text in Text2 and
 * the group label in Text3. Yes/No parameters get Role 1 and a ValueBool for their stored flag.
 * CompareTo sorts rows by group label, then by name.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.WPFAPI.Converter;
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels.Generic;
using System;
using System.Windows.Controls.Primitives;

namespace RevitPOVPlugIn.ViewModel
{
    /// <summary>
    /// Viewmodel of a parameter and its value for export
    /// </summary>
    public class ParameterAndValueItemVM : SimpleItemVM<Parameter>, IComparable
    {
        /// <summary>
        /// Instantiates a viewmodel containing the data of a parameter
        /// </summary>
        /// <param name="param">The parameter</param>
        public ParameterAndValueItemVM(Parameter param) : base(param)
        {
            Text1 = param.Definition.Name;
            // An ElementId parameter holding InvalidElementId shows an empty value instead of
            // formatted text for the invalid id.
            if(param.StorageType == StorageType.ElementId && param.AsElementId() == ElementId.InvalidElementId)
            {
                this.Text2 = string.Empty;
            }
            else if (param.StorageType == StorageType.String)
            {
                this.Text2 = param.AsString();
            }
            else
            {
                // Storage types other than String use AsValueString, so the shown text is
                // formatted rather than raw.
                this.Text2 = param.AsValueString();
            }
            this.Text3 = ForgeCalls.LabelUtils_GetLabelForGroup(ForgeCalls.Definition_ParameterGroup(param.Definition));
            if(ForgeCalls.Definition_ParameterType(param.Definition) == FParameterType.GetId("YesNo"))
            {
                this.Role = 1;
                // Any nonzero stored integer reads as true.
                this.ValueBool = param.AsInteger() != 0;
            }
            else
            {
                this.Role = 0;
            }
        }

        /// <summary>
        /// Compares a ParameterAndValueItemVM to another based on:
        /// 1. parameter group
        /// 2. parameter name
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            ParameterAndValueItemVM other = obj as ParameterAndValueItemVM;
            // A null or non-matching object compares as equal rather than throwing.
            if (other == null)
                return 0;

            NaturalStringOrderComparer orderComparer = new NaturalStringOrderComparer();
            int naturalStringOrderComparerResult = orderComparer.Compare(this.Text3, other.Text3);
            if (naturalStringOrderComparerResult != 0)
                return naturalStringOrderComparerResult;

            // The name breaks ties only when the group labels compare equal.
            return orderComparer.Compare(this.Text1, other.Text1);
        }
    }
}

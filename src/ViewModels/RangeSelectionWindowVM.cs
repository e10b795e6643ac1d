using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RevitPOVPlugIn.ViewModels
{
	/// <summary>
	/// Dialog for choosing a report scope. It can also include objects from closed worksets.
	/// </summary>
	public class RangeSelectionWindowVM : WindowVM
	{
		public RangeSelectionWindowVM(List<SimpleItemVM> levelItems, List<SimpleItemVM> modelItems, bool preSelection,
			bool workSharedState_doc, bool isIncludeObjInClosedWorkSet)
		{
			// Creates the radio choices that are shown, from the given parameters/lists.
			this.RangeVm = new RangeVM(
				// always available options
				(RangeType.Project |
				RangeType.View |
				RangeType.PreSelection |

				// options whose availability for user selection depends on the report type (and which of the options are not supported). if one of these options are not given in the flags, the selection won't show them, even when a non-empty list is given to SetItemsForRange
				RangeType.Levels |
				RangeType.SelectionCurrentDocument |
				RangeType.SelectionLinkedDocuments |
				RangeType.Models)
				);

			// A null or empty list removes that range's items. The radio choice itself stays
			// visible.
			this.RangeVm.SetItemsForRange(RangeType.Levels, levelItems);
			this.RangeVm.SetItemsForRange(RangeType.Models, modelItems);

			// Order matters here: everything is enabled first, then PreSelection is overridden by
			// whether a preselection exists.
			this.RangeVm.SetEnableStateOfRanges(RangeType.All, true);
			this.RangeVm.SetEnableStateOfRanges(RangeType.PreSelection, preSelection);

			// The default scope is PreSelection when one exists, otherwise the whole project.
			if (preSelection)
			{
				this.RangeVm.Range = RangeType.PreSelection;
			}
			else
			{
				this.RangeVm.Range = RangeType.Project;
			}

			// In a non-workshared document the option stays disabled, and
			// IsIncludeObjectsInClosedWorkset keeps its default.
			if (workSharedState_doc)
			{
				this.IsIncludeObjtsInWksetEnabled = true;
				this.IsIncludeObjectsInClosedWorkset = isIncludeObjInClosedWorkSet;
			}

			this.OkButtonClickedCmd = new RelayCommand(OkClicked, CanOkClickedExecute);

		}

		public bool IsIncludeObjectsInClosedWorkset
		{
			get { return PropertyValue(() => IsIncludeObjectsInClosedWorkset); }
			set { SetPropertyValue(() => IsIncludeObjectsInClosedWorkset, value); }
		}

		public bool IsIncludeObjtsInWksetEnabled
		{
			get { return PropertyValue(() => IsIncludeObjtsInWksetEnabled); }
			set { SetPropertyValue(() => IsIncludeObjtsInWksetEnabled, value); }
		}

		public RangeVM RangeVm
		{
			get { return PropertyValue(() => RangeVm); }
			private set { SetPropertyValue(() => RangeVm, value); }
		}

		public RelayCommand OkButtonClickedCmd { get; private set; }

		public override void OnWindowLoaded()
		{
			base.OnWindowLoaded();
		}

		protected bool CanOkClickedExecute(object obj)
		{
			if (!InUse)
			{
				return true;        //Cancel button does not need validation
			}

			// While the window is in use, OK is enabled only when validation passes.
			return this.ValidateProperties();
		}

		protected void OkClicked(System.Object buttonObj)
		{
		}

		protected override string OnValidate(string propertyName)
		{
			return base.OnValidate(propertyName);

		}


	}
}

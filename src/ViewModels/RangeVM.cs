/*
 * RangeType is a set of bit flags naming the scopes a user can choose. RangeVM holds the chosen
 * range, per-range visibility and enable maps, and one combined item list that is filtered down to
 * the current range. Range and RangeInt mirror each other: setting either updates both, raises
 * RangeChanged when the value differs, and always re-evaluates whether the list is enabled and
 * refreshes its filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Welvidor.BelviLix.GUI.Utility;
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;

namespace RevitPOVPlugIn.ViewModels
{
	/// <summary>
	/// Each named range is a single bit, so ranges can be combined; All holds all eight bits.
	/// </summary>
	[ Flags ]
	public enum RangeType
	{
		None = 0,
		Project = (1<<0),
		View = (1<<1),
		PreSelection = (1<<2),
		Levels = (1<<3),
		Models = (1<<4),
		SelectionCurrentDocument = (1<<5),
		SelectionLinkedDocuments = (1<<6),
		Views = (1<<7),
		All = (Project | View | PreSelection | Levels | Models | SelectionCurrentDocument | SelectionLinkedDocuments | Views),
	}

	public class RangeVM : VMBase
	{
		Dictionary<RangeType, List<SimpleItemVM>> rangeListItems;

		public RangeVM(RangeType ranges)
		{
			this.rangeListItems = new Dictionary<RangeType, List<SimpleItemVM>>();
			this.HasRangeListItems = false;
			this.RangeVisibilities = new Dictionary<RangeType, bool>();
			this.RangeEnables = new Dictionary<RangeType, bool>();
			this.Range = RangeType.None;

			// GetValues also yields None and All; since HasFlag(None) is always true, None is
			// always visible, while All is visible only when every flag is passed.
			foreach (RangeType r in Enum.GetValues(typeof(RangeType)))
			{
				RangeVisibilities.Add(r, ranges.HasFlag(r));
				RangeEnables.Add( r, true);
			}
		}

		[Welvidor.WPFAPI.ViewModels.Utils.RestorableProperty]
		public RangeType Range
		{
			get { return PropertyValue(() => Range); }
			set
			{
				// CheckRangeListState runs even when the value is unchanged.
				bool data_changed = this.Range != value;
				if(data_changed)
				{
					SetPropertyValue(() => Range, value);
					SetPropertyValue(() => RangeInt, (int)value);
					RangeChanged?.Invoke(this, EventArgs.Empty);

				}
				CheckRangeListState();
			}
		}

		public int RangeInt
		{
			get { return PropertyValue(() => RangeInt); }
			set
			{
				bool data_changed = this.RangeInt != value;
				// Only values with a name are accepted: 8 (Levels) or 255 (All) are taken, but 3
				// (Project|View) is ignored.
				if(data_changed && Enum.IsDefined(typeof(RangeType), value))
				{
					SetPropertyValue(() => RangeInt, value);
					SetPropertyValue(() => Range, (RangeType)value);
					RangeChanged?.Invoke(this, EventArgs.Empty);
				}
				CheckRangeListState();
			}
		}

		public CRevMultiSelListCollectionView<SimpleItemVM> RangeListItems
		{
			get { return PropertyValue(() => RangeListItems); }
			private set { SetPropertyValue(() => RangeListItems, value); }
		}

		public bool HasRangeListItems
		{
			get { return PropertyValue(() => HasRangeListItems); }
			private set { SetPropertyValue(() => HasRangeListItems, value); }
		}

		public bool RangeListEnabled
		{
			get { return PropertyValue(() => RangeListEnabled); }
			private set { SetPropertyValue(() => RangeListEnabled, value); }
		}

		public Dictionary<RangeType, bool> RangeVisibilities { get; private set; }

		public Dictionary<RangeType, bool> RangeEnables { get; private set; }

		public event EventHandler RangeChanged;

		/// <summary>
		/// Overwrites every entry, so ranges not in the argument become hidden.
		/// </summary>
		public void SetVisibleRanges(RangeType ranges)
		{
			foreach(RangeType r in Enum.GetValues(typeof(RangeType)))
			{
				this.RangeVisibilities[r] = ranges.HasFlag(r);
			}
		}

		/// <summary>
		/// Only the flagged entries change; passing All updates every entry, including None.
		/// </summary>
		public void SetEnableStateOfRanges(RangeType ranges, bool enabled)
		{
			foreach(RangeType r in Enum.GetValues(typeof(RangeType)))
			{
				if (ranges.HasFlag(r))
				{
					RangeEnables[r] = enabled;
				}
			}
		}

		/// <summary>
		/// Sets the passed items to belong (when chosen) to the given range. If the passed collection is null or empty, it removes the entry belonging to the range.
		/// </summary>
		public void SetItemsForRange(RangeType rt, IList<SimpleItemVM> itemList)
		{
			// remove the entry belonging to the given range.
			if (itemList == null || !itemList.Any())
			{
				rangeListItems.Remove(rt);
			}
			else // if a list is passed, use it.
			{
				// The list is copied, so later edits to the caller's list are not reflected.
				rangeListItems[rt] = itemList.ToList();
			}

			// regardless, re-create the entire collections by traversing all entries and converting them into a single collection, taking their key (range) into account.
			List<SimpleItemVM> overallList = new List<SimpleItemVM>();
			foreach(var kvp in rangeListItems)
			{
				// Each item is cloned and tagged with its range's number, for example Role 8 for
				// Levels, so the filter below shows it only while RangeInt is 8.
				kvp.Value.ForEach(si => { var cl = si.Clone() as SimpleItemVM; cl.Role = (int)kvp.Key; overallList.Add(cl); } );
			}

			// A new collection view replaces the previous one on every call.
			this.RangeListItems = new CRevMultiSelListCollectionView<SimpleItemVM>(overallList);
			this.RangeListItems.SortDescriptions.Add(new SortDescription("Text1", ListSortDirection.Ascending));
			this.RangeListItems.Filter = (object o) => { return ((SimpleItemVM)o).Role == this.RangeInt; };
			this.HasRangeListItems = overallList.Any();
		}

		private void CheckRangeListState()
		{
			// The item list is usable only for Views, Levels and Models; every other range,
			// including combinations, disables it.
			switch (this.Range)
			{
				case RangeType.Views: 
				case RangeType.Levels: 
				case RangeType.Models:
					{
						this.RangeListEnabled = true;
					}
					break;
				default:
					{
						this.RangeListEnabled = false;
					}
					break;
			}
			// Refresh reapplies the Role filter for the new range; the view is null until items
			// have been set.
			this.RangeListItems?.Refresh();
		}
	}
}

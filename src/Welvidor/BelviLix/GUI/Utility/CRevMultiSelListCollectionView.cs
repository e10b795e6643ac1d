/*
 * Provides a WPF list view over item view models that tracks selection through each item's
 * IsSelected flag. The counts and the selected list are computed afresh on every read.
 * SelectAllItems and SetSelectedItems change the flags and then write SelectionHasChanged. That
 * write raises the property change for IsMultipleItemSelected and the SelectionChanged event.
 * Setting FilterCondition passes the filter text to each item and refreshes the view.
 */
using Welvidor.WPFAPI.ViewModels;
using Welvidor.WPFAPI.ViewModels.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Welvidor.BelviLix.GUI.Utility
{
	public class CRevMultiSelListCollectionView<TItem> : ListCollectionView, ISelectionObserverVM, IFilterableVM<string>, ISelectionObservable<TItem> where TItem : IItemVM
	{
		/// <summary>
		/// Initializes a new instance of the CRevMultiSelListCollectionView class.
		/// </summary>
		public CRevMultiSelListCollectionView(IList list):
			base(list)
		{
		}

		public event EventHandler SelectionChanged;

		#region Properties

		public int SelectedCount
		{
			get
			{
				// Each read scans the whole internal list, so the cost grows with the list size.
				return InternalList.Cast<TItem>().Where(item => item.IsSelected).Count();
			}
		}

		public bool IsMultipleItemSelected
		{
			get
			{
				if (SelectedCount>1) return true;
				return false;

			}
		}

		public IList<TItem> SelectedItems
		{
			get
			{
				return new List<TItem>(InternalList.Cast<TItem>().Where(item => item.IsSelected));
			}
		}


		#endregion


		#region ISelectionObserverVM methods

		/// <summary>
		/// The setter is write-only, and any value, true or false, raises both notifications; the
		/// value itself is ignored.
		/// </summary>
		public bool SelectionHasChanged
		{
			set
			{
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsMultipleItemSelected"));
				if(SelectionChanged!=null)
					SelectionChanged(this, EventArgs.Empty);
			}
		}

		public void SelectAllItems(bool visibleOnly)
		{
			IEnumerable items;
			// With visibleOnly the view itself is walked, and each item must also report
			// IsVisible; otherwise every item in the source collection is selected.
			if(visibleOnly)
				items = this;
			else
				items = SourceCollection;
			items.Cast<TItem>().Select(item => {return item;}).ToList().Where(si=>{return (visibleOnly)?si.IsVisible:true;}).ToList().ForEach(si => si.IsSelected = true);
			SelectionHasChanged = true;
		}

		public void SetSelectedItems(IList<TItem> items, bool visibleOnly)
		{
			IEnumerable collItems;
			if(visibleOnly)
				collItems = this;
			else
				collItems = SourceCollection;
			// Items in the chosen scope that are not in items are deselected. With visibleOnly,
			// hidden items keep the selection state they had.
			collItems.Cast<TItem>().Select(item => {return item;}).ToList().Where(si=>{return (visibleOnly)?si.IsVisible:true;}).ToList().ForEach(si => si.IsSelected = items.Contains(si));
			SelectionHasChanged = true;
		}

		#endregion


		#region IFilterableVM<string> Members
		public virtual string FilterCondition
		{
			set 
			{
				foreach(var collitem in this.SourceCollection)
				{
					SimpleItemVM item = collitem as SimpleItemVM;
					// At the first item that is not a SimpleItemVM the setter returns: later items
					// are not filtered and Refresh is skipped.
					if(item==null) return;
					item.ApplyFilter(value);
				}
				this.Refresh();
			}
		}

		#endregion
	}
}

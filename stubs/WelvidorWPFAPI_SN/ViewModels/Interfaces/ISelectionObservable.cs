// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;

namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>A collection of T whose selection others can watch and read.</summary>
	public interface ISelectionObservable<T>
	{
		/// <summary>Raised after the selection changed.</summary>
		event EventHandler SelectionChanged;

		/// <summary>The selected items, as a new list.</summary>
		IList<T> SelectedItems { get; }

		/// <summary>The number of selected items.</summary>
		int SelectedCount { get; }
	}
}

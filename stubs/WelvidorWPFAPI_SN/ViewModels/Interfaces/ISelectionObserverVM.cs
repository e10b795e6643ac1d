// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>
	/// A collection view model that is told when the selection of its items changed and can select
	/// all of them.
	/// </summary>
	public interface ISelectionObserverVM
	{
		/// <summary>Write-only trigger: any assignment reports that the selection changed.</summary>
		bool SelectionHasChanged { set; }

		/// <summary>Selects every item, or only the items that pass the current filter.</summary>
		void SelectAllItems(bool visibleOnly);
	}
}

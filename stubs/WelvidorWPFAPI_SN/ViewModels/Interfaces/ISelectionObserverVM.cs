// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>
	/// A collection view model that is told when the selection of its items changed and can select
	/// all of them. No member is called through the interface, so it declares none.
	/// </summary>
	public interface ISelectionObserverVM
	{
	}
}

// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>
	/// A collection of T whose selection others can watch and read. No member is called through
	/// the interface, so it declares none.
	/// </summary>
	public interface ISelectionObservable<T>
	{
	}
}

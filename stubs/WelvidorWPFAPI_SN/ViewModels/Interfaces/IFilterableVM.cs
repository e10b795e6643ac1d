// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>
	/// A view model whose content can be filtered by a condition of type T. No member is called
	/// through the interface, so it declares none.
	/// </summary>
	public interface IFilterableVM<T>
	{
	}
}

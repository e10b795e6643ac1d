// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>A view model whose content can be filtered by a condition of type T.</summary>
	public interface IFilterableVM<T>
	{
		/// <summary>Write-only: applies the condition as the current filter.</summary>
		T FilterCondition { set; }
	}
}

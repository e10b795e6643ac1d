// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Interfaces
{
	/// <summary>A list item that can be selected and hidden by a filter.</summary>
	public interface IItemVM
	{
		bool IsSelected { get; set; }

		/// <summary>Whether the item passes the current filter.</summary>
		bool IsVisible { get; }
	}
}

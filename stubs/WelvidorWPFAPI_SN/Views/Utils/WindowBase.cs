// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System.Windows;
using Welvidor.WPFAPI.ViewModels;

namespace Welvidor.WPFAPI.Views.Utils
{
	/// <summary>
	/// Base window: when it has loaded, the OnWindowLoaded of a <see cref="WindowVM"/> DataContext
	/// is called.
	/// </summary>
	public class WindowBase : Window
	{
		public WindowBase()
		{
			Loaded += (s, e) => (DataContext as WindowVM)?.OnWindowLoaded();
		}
	}
}

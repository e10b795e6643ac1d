// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Windows;
using Welvidor.WPFAPI.ViewModels;

namespace Welvidor.WPFAPI.Views.Utils
{
	/// <summary>
	/// Base window: when it has loaded, a <see cref="WindowVM"/> DataContext is marked in use and
	/// its OnWindowLoaded is called; when it closes, the view model is marked not in use.
	/// </summary>
	public class WindowBase : Window
	{
		public WindowBase()
		{
			Loaded += WindowBase_Loaded;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			(DataContext as WindowVM)?.NotifyWindowClosed();
		}

		private void WindowBase_Loaded(object sender, RoutedEventArgs e)
		{
			(DataContext as WindowVM)?.NotifyWindowLoaded();
		}
	}
}

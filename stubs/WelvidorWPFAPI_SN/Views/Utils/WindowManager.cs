// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Welvidor.WPFAPI.ViewModels;
using Welvidor.WPFAPI.ViewModels.Utils;

namespace Welvidor.WPFAPI.Views.Utils
{
	/// <summary>
	/// Shows windows with their view models. Keeps the [RestorableProperty] values of a view model
	/// (and of the view models it holds) under its id when the window closes, and restores them
	/// into the next view model shown with the same id, for the lifetime of the process.
	/// </summary>
	public sealed class WindowManager
	{
		private readonly Dictionary<string, object> m_saved = new Dictionary<string, object>();

		public static WindowManager Instance { get; } = new WindowManager();

		/// <summary>
		/// Restores the saved values, makes the view model the view's DataContext and shows the
		/// view as a dialog; returns the dialog result once the window has closed. The add-in
		/// always passes true for <paramref name="modal"/>.
		/// </summary>
		public bool? ShowWindow(Window view, WindowVM vm, string vmId, bool modal)
		{
			Restorable(vmId, vm, false);
			view.DataContext = vm;
			vm.InUse = true;
			view.Closed += (s, e) =>
			{
				Restorable(vmId, vm, true);
				vm.InUse = false;
			};
			return view.ShowDialog();
		}

		private void Restorable(string key, object vm, bool save)
		{
			if (key == null || vm == null)
				return;
			foreach (PropertyInfo property in vm.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length != 0)
					continue;
				string path = key + "." + property.Name;
				object value;
				if (property.IsDefined(typeof(RestorablePropertyAttribute), true))
				{
					if (save)
						m_saved[path] = property.GetValue(vm);
					else if (m_saved.TryGetValue(path, out value) && property.CanWrite && property.PropertyType.IsInstanceOfType(value))
						property.SetValue(vm, value);
				}
				else if (typeof(VMBase).IsAssignableFrom(property.PropertyType))
				{
					Restorable(path, property.GetValue(vm), save);
				}
			}
		}
	}
}

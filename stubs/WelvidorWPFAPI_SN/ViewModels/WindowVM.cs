// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System.Linq;
using System.Reflection;

namespace Welvidor.WPFAPI.ViewModels
{
	/// <summary>
	/// View model of a window shown through <c>Welvidor.WPFAPI.Views.Utils.WindowManager</c>; it
	/// knows whether its window is open.
	/// </summary>
	public abstract class WindowVM : VMBase
	{
		/// <summary>
		/// True while the view model's window is in use: from the moment it is shown until it is
		/// closed.
		/// </summary>
		public bool InUse
		{
			get { return PropertyValue(() => InUse); }
			internal set { SetPropertyValue(() => InUse, value); }
		}

		/// <summary>
		/// Called when the window has loaded. Overrides should call the base.
		/// </summary>
		public virtual void OnWindowLoaded()
		{
		}

		/// <summary>
		/// True when <see cref="VMBase.OnValidate"/> returns null or empty for every public property.
		/// </summary>
		public bool ValidateProperties()
		{
			return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.All(p => string.IsNullOrEmpty(OnValidate(p.Name)));
		}
	}
}

// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;

namespace Welvidor.WPFAPI.ViewModels
{
	/// <summary>
	/// View model of a window shown through <c>Welvidor.WPFAPI.Views.Utils.WindowManager</c> (or
	/// bound to a <c>WindowBase</c>). It knows whether its window is open and can ask it to close.
	/// </summary>
	public abstract class WindowVM : VMBase
	{
		private bool _loadedNotified;

		/// <summary>
		/// Raised by <see cref="CloseWindow"/>; the window manager closes the window with the result.
		/// </summary>
		internal event Action<WindowVM, bool?> CloseRequested;

		/// <summary>
		/// True while the view model's window is in use: from the moment it is shown (or loaded)
		/// until it is closed.
		/// </summary>
		public bool InUse
		{
			get { return PropertyValue(() => InUse); }
			private set { SetPropertyValue(() => InUse, value); }
		}

		/// <summary>
		/// The result the window closed with the last time (the dialog result of a modal window, the
		/// result passed to <see cref="CloseWindow"/> for a modeless one); null before that.
		/// </summary>
		public bool? WindowResult
		{
			get { return PropertyValue(() => WindowResult); }
			private set { SetPropertyValue(() => WindowResult, value); }
		}

		/// <summary>
		/// Called once each time the window has loaded, after <see cref="InUse"/> became true.
		/// Overrides should call the base.
		/// </summary>
		public virtual void OnWindowLoaded()
		{
		}

		/// <summary>
		/// True when <see cref="VMBase.OnValidate"/> returns null or empty for every public property.
		/// </summary>
		public bool ValidateProperties()
		{
			return CollectValidationErrors().Count == 0;
		}

		/// <summary>
		/// Asks the window showing this view model to close with the given result (for a modal
		/// window it becomes the return value of ShowWindow). Does nothing if no window is attached.
		/// </summary>
		public void CloseWindow(bool? result)
		{
			CloseRequested?.Invoke(this, result);
		}

		/// <summary>The window is about to be shown.</summary>
		internal void AttachToWindow()
		{
			_loadedNotified = false;
			WindowResult = null;
			InUse = true;
		}

		/// <summary>The window has loaded: marks the view model in use and calls OnWindowLoaded once.</summary>
		internal void NotifyWindowLoaded()
		{
			if (_loadedNotified)
				return;
			_loadedNotified = true;
			InUse = true;
			OnWindowLoaded();
		}

		/// <summary>The window has closed.</summary>
		internal void NotifyWindowClosed()
		{
			_loadedNotified = false;
			InUse = false;
		}

		/// <summary>The window has closed with the given result.</summary>
		internal void NotifyWindowClosed(bool? result)
		{
			WindowResult = result;
			NotifyWindowClosed();
		}
	}
}

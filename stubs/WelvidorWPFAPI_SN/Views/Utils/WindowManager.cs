// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Windows;
using Welvidor.WPFAPI.ViewModels;
using Welvidor.WPFAPI.ViewModels.Utils;

namespace Welvidor.WPFAPI.Views.Utils
{
	/// <summary>
	/// Shows windows with their view models. Keeps the [RestorableProperty] values of a view model
	/// under its id when the window closes and restores them into the next view model shown with
	/// the same id (in memory, for the lifetime of the process).
	/// </summary>
	public sealed class WindowManager
	{
		private readonly RestorablePropertyStore _store;

		private WindowManager(RestorablePropertyStore store)
		{
			_store = store;
		}

		public static WindowManager Instance { get; } = new WindowManager(RestorablePropertyStore.Default);

		/// <summary>
		/// Restores the view model's restorable properties saved under <paramref name="vmId"/> (a
		/// null id neither restores nor saves), makes it the view's DataContext, marks it in use and
		/// shows the view. Modal: returns the dialog result once the window has closed. Modeless:
		/// returns null at once. When the window closes the restorable properties are saved and the
		/// view model is marked not in use. <see cref="WindowVM.CloseWindow"/> closes the window.
		/// </summary>
		public bool? ShowWindow(Window view, WindowVM vm, string vmId, bool modal)
		{
			if (view == null) throw new ArgumentNullException(nameof(view));
			if (vm == null) throw new ArgumentNullException(nameof(vm));

			_store.Restore(vmId, vm);
			view.DataContext = vm;

			var session = new Session(_store, view, vm, vmId, modal);
			session.Start();

			if (!modal)
			{
				view.Show();
				return null;
			}

			try
			{
				return view.ShowDialog();
			}
			finally
			{
				// Normally done by the Closed event; this covers a ShowDialog that failed early.
				session.End(save: false);
			}
		}

		/// <summary>Ties one view model to one showing of a window.</summary>
		private sealed class Session
		{
			private readonly RestorablePropertyStore _store;
			private readonly Window _view;
			private readonly WindowVM _vm;
			private readonly string _vmId;
			private readonly bool _modal;
			private bool? _requestedResult;
			private bool _ended;

			internal Session(RestorablePropertyStore store, Window view, WindowVM vm, string vmId, bool modal)
			{
				_store = store;
				_view = view;
				_vm = vm;
				_vmId = vmId;
				_modal = modal;
			}

			internal void Start()
			{
				_view.Loaded += View_Loaded;
				_view.Closed += View_Closed;
				_vm.CloseRequested += Vm_CloseRequested;
				_vm.AttachToWindow();
			}

			internal void End(bool save)
			{
				if (_ended)
					return;
				_ended = true;

				_view.Loaded -= View_Loaded;
				_view.Closed -= View_Closed;
				_vm.CloseRequested -= Vm_CloseRequested;

				if (save)
					_store.Save(_vmId, _vm);
				_vm.NotifyWindowClosed(_modal ? _view.DialogResult : _requestedResult);
			}

			private void View_Loaded(object sender, RoutedEventArgs e)
			{
				_vm.NotifyWindowLoaded();
			}

			private void View_Closed(object sender, EventArgs e)
			{
				End(save: true);
			}

			private void Vm_CloseRequested(WindowVM vm, bool? result)
			{
				if (!_view.Dispatcher.CheckAccess())
				{
					_view.Dispatcher.BeginInvoke(new Action(() => Vm_CloseRequested(vm, result)));
					return;
				}
				if (_ended)
					return;

				_requestedResult = result;
				if (_modal && result.HasValue)
					_view.DialogResult = result; // closes the dialog; ShowDialog returns it
				else
					_view.Close();
			}
		}
	}
}

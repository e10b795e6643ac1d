// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Windows.Input;

namespace Welvidor.WPFAPI.Utils
{
	/// <summary>
	/// ICommand that calls delegates. CanExecuteChanged follows CommandManager.RequerySuggested, so
	/// WPF re-queries CanExecute on focus, input and similar events.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		/// <summary>A command that can always execute.</summary>
		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		/// <summary>A command that can execute when <paramref name="canExecute"/> (if given) returns true.</summary>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}

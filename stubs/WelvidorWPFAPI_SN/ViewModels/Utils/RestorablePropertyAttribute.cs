// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;

namespace Welvidor.WPFAPI.ViewModels.Utils
{
	/// <summary>
	/// Marks a view-model property whose value WindowManager keeps when the window closes and puts
	/// back into the next view model shown under the same id (in memory, for the process lifetime).
	/// Also honoured on view models reached through VMBase-typed properties of the window's view
	/// model (e.g. a RangeVM inside a window VM).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class RestorablePropertyAttribute : Attribute
	{
	}
}

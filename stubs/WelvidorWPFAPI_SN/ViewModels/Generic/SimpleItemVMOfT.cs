// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Generic
{
	/// <summary>
	/// A <see cref="SimpleItemVM"/> made from the object it describes. The texts start empty and
	/// the id at 0; the derived item fills them from the object.
	/// </summary>
	public class SimpleItemVM<T> : SimpleItemVM
	{
		public SimpleItemVM(T item)
			: base(string.Empty, string.Empty, string.Empty, 0)
		{
		}
	}
}

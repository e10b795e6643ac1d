// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.ViewModels.Generic
{
	/// <summary>
	/// A <see cref="SimpleItemVM"/> that carries the object it describes. The texts start empty
	/// and the id at 0; the derived item fills them.
	/// </summary>
	public class SimpleItemVM<T> : SimpleItemVM
	{
		public SimpleItemVM(T item)
			: base(string.Empty, string.Empty, string.Empty, 0)
		{
			Item = item;
		}

		/// <summary>The object the item describes.</summary>
		public T Item { get; }
	}
}

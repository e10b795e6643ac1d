// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Welvidor.WPFAPI.ViewModels.Interfaces;

namespace Welvidor.WPFAPI.ViewModels
{
	/// <summary>
	/// General list item: up to three texts, an id, a role tag and the usual selection, visibility,
	/// editability and check-box flags. Items sort by Id, then Text1.
	/// </summary>
	/// <remarks>
	/// Only the non-generic IComparable is implemented, on purpose: an IComparable&lt;SimpleItemVM&gt;
	/// would (through contravariance) be preferred by List&lt;Derived&gt;.Sort() and bypass
	/// overrides of <see cref="CompareTo"/> in derived items.
	/// Equals is reference equality (not overridden).
	/// </remarks>
	public class SimpleItemVM : INotifyPropertyChanged, IItemVM, IComparable, ICloneable
	{
		private string _text1;
		private string _text2;
		private string _text3;
		private int _role;
		private bool _isEditable;
		private bool _isVisible = true;
		private bool _isSelected;

		public SimpleItemVM(string text1)
			: this(text1, null, null, 0)
		{
		}

		public SimpleItemVM(string text1, long id)
			: this(text1, null, null, id)
		{
		}

		public SimpleItemVM(string text1, string text2, long id)
			: this(text1, text2, null, id)
		{
		}

		public SimpleItemVM(string text1, string text2, string text3, long id)
		{
			_text1 = text1;
			_text2 = text2;
			_text3 = text3;
			Id = id;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The identifier given at construction.</summary>
		public long Id { get; }

		/// <summary>The main (display) text.</summary>
		public string Text1
		{
			get { return _text1; }
			set { Set(ref _text1, value); }
		}

		public string Text2
		{
			get { return _text2; }
			set { Set(ref _text2, value); }
		}

		public string Text3
		{
			get { return _text3; }
			set { Set(ref _text3, value); }
		}

		/// <summary>The item's description; the same as <see cref="Text1"/>.</summary>
		public string Description => Text1;

		/// <summary>A free category tag chosen by the user of the item.</summary>
		public int Role
		{
			get { return _role; }
			set { Set(ref _role, value); }
		}

		public bool IsEditable
		{
			get { return _isEditable; }
			set { Set(ref _isEditable, value); }
		}

		/// <summary>Whether the item passes the current filter; true by default.</summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			set { Set(ref _isVisible, value); }
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set { Set(ref _isSelected, value); }
		}

		/// <summary>A boolean value of the item, e.g. for a check box.</summary>
		public bool ValueBool { get; set; }

		/// <summary>
		/// Sets <see cref="IsVisible"/>: true when the filter is null or empty, or when Text1, Text2
		/// or Text3 contains it (ignoring case).
		/// </summary>
		public void ApplyFilter(string filter)
		{
			IsVisible = string.IsNullOrEmpty(filter)
				|| Contains(Text1, filter)
				|| Contains(Text2, filter)
				|| Contains(Text3, filter);
		}

		/// <summary>
		/// Member-wise copy of the item (same runtime type); the copy has no PropertyChanged
		/// subscribers.
		/// </summary>
		public virtual object Clone()
		{
			var copy = (SimpleItemVM)MemberwiseClone();
			copy.PropertyChanged = null;
			return copy;
		}

		/// <summary>
		/// Orders by <see cref="Id"/>, then by <see cref="Text1"/> (current culture); the object is a
		/// SimpleItemVM.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			var other = (SimpleItemVM)obj;
			int result = Id.CompareTo(other.Id);
			if (result != 0)
				return result;
			return string.Compare(Text1, other.Text1, StringComparison.CurrentCulture);
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>Assigns <paramref name="value"/> to the field and notifies when it differs.</summary>
		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			OnPropertyChanged(propertyName);
		}

		private static bool Contains(string text, string part)
		{
			return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}

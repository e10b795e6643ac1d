// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Welvidor.WPFAPI.ViewModels
{
	/// <summary>
	/// Base view model: a per-instance property store with change notification, and the
	/// <see cref="OnValidate"/> hook that <see cref="WindowVM.ValidateProperties"/> asks for each
	/// property.
	/// </summary>
	/// <remarks>
	/// Derived classes write their properties as
	/// <c>get { return PropertyValue(() => Name); } set { SetPropertyValue(() => Name, value); }</c>.
	/// The store is keyed by the property name taken from the expression.
	/// </remarks>
	public abstract class VMBase : INotifyPropertyChanged
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns the stored value of the property named by the expression, or default(T) when it
		/// was never set (or holds a value that is not a T).
		/// </summary>
		protected T PropertyValue<T>(Expression<Func<T>> property)
		{
			object stored;
			return _values.TryGetValue(GetPropertyName(property), out stored) && stored is T ? (T)stored : default(T);
		}

		/// <summary>
		/// Stores the value of the property named by the expression and raises PropertyChanged for
		/// it when the value differs from the previous one (an unset property counts as default(T)).
		/// </summary>
		protected void SetPropertyValue<T>(Expression<Func<T>> property, T value)
		{
			string name = GetPropertyName(property);
			bool changed = !EqualityComparer<T>.Default.Equals(PropertyValue(property), value);
			_values[name] = value;
			if (changed)
				NotifyPropertyChanged(name);
		}

		/// <summary>
		/// Raises PropertyChanged for the given name, e.g. for a property derived from others.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Validation hook: returns an error text for the property, or null/empty when it is valid.
		/// The base accepts everything.
		/// </summary>
		protected virtual string OnValidate(string propertyName)
		{
			return null;
		}

		private static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));

			Expression body = property.Body;
			var unary = body as UnaryExpression;
			if (unary != null && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
				body = unary.Operand;

			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("The expression must name a property, e.g. () => Name.", nameof(property));
			return member.Member.Name;
		}
	}
}

// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Welvidor.WPFAPI.ViewModels
{
	/// <summary>
	/// Base view model: a per-instance property store with change notification, and an
	/// IDataErrorInfo implementation that asks <see cref="OnValidate"/> for each property.
	/// </summary>
	/// <remarks>
	/// Derived classes write their properties as
	/// <c>get { return PropertyValue(() => Name); } set { SetPropertyValue(() => Name, value); }</c>.
	/// The store is keyed by the property name taken from the expression.
	/// </remarks>
	public abstract class VMBase : INotifyPropertyChanged, IDataErrorInfo
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns the stored value of the property named by the expression, or default(T) when it
		/// was never set (or holds a value that is not a T).
		/// </summary>
		protected T PropertyValue<T>(Expression<Func<T>> property)
		{
			string name = GetPropertyName(property);
			object stored;
			lock (_values)
			{
				if (!_values.TryGetValue(name, out stored))
					return default(T);
			}
			return stored is T ? (T)stored : default(T);
		}

		/// <summary>
		/// Stores the value of the property named by the expression and raises PropertyChanged for
		/// it when the value differs from the previous one (an unset property counts as default(T)).
		/// </summary>
		protected void SetPropertyValue<T>(Expression<Func<T>> property, T value)
		{
			string name = GetPropertyName(property);
			bool changed;
			lock (_values)
			{
				object old;
				if (!_values.TryGetValue(name, out old))
				{
					changed = !EqualityComparer<T>.Default.Equals(default(T), value);
				}
				else if (old is T)
				{
					changed = !EqualityComparer<T>.Default.Equals((T)old, value);
				}
				else
				{
					// Stored null for a reference type, or a value of another type.
					changed = !(old == null && value == null);
				}
				_values[name] = value;
			}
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

		/// <summary>The errors of every public property, as returned by <see cref="OnValidate"/>.</summary>
		internal List<string> CollectValidationErrors()
		{
			var errors = new List<string>();
			foreach (string name in PublicPropertyNames(GetType()))
			{
				string error = OnValidate(name);
				if (!string.IsNullOrEmpty(error))
					errors.Add(error);
			}
			return errors;
		}

		string IDataErrorInfo.this[string columnName] => OnValidate(columnName);

		string IDataErrorInfo.Error
		{
			get
			{
				List<string> errors = CollectValidationErrors();
				return errors.Count == 0 ? null : string.Join(Environment.NewLine, errors);
			}
		}

		/// <summary>Names of the public, non-indexed instance properties of a type, each once.</summary>
		internal static IEnumerable<string> PublicPropertyNames(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0)
				.Select(p => p.Name)
				.Distinct(StringComparer.Ordinal);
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

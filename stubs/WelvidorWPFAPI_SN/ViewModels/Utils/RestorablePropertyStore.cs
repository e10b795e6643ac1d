// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Welvidor.WPFAPI.ViewModels.Utils
{
	/// <summary>
	/// In-memory store of [RestorableProperty] values, keyed by view-model id and property path
	/// ("Name" on the view model itself, "Child.Name" on a VMBase reached through its property
	/// "Child"). Used by WindowManager; has no WPF dependency.
	/// </summary>
	internal sealed class RestorablePropertyStore
	{
		private const int MaxDepth = 8;

		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

		/// <summary>The process-wide store.</summary>
		internal static RestorablePropertyStore Default { get; } = new RestorablePropertyStore();

		/// <summary>
		/// Remembers the current values of the view model's restorable properties. A null value
		/// forgets the property (nothing is restored for it next time).
		/// </summary>
		internal void Save(string vmId, object vm)
		{
			if (vmId == null || vm == null) return;
			Walk(vm, vmId + "::", new HashSet<object>(ReferenceComparer.Instance) { vm }, 0, save: true);
		}

		/// <summary>
		/// Puts remembered values back into the view model. A value whose type does not fit the
		/// property, a property without setter, and a setter that throws are skipped silently.
		/// </summary>
		internal void Restore(string vmId, object vm)
		{
			if (vmId == null || vm == null) return;
			Walk(vm, vmId + "::", new HashSet<object>(ReferenceComparer.Instance) { vm }, 0, save: false);
		}

		internal bool TryGetValue(string vmId, string propertyPath, out object value)
		{
			lock (_values)
				return _values.TryGetValue(vmId + "::" + propertyPath, out value);
		}

		private void Walk(object vm, string prefix, HashSet<object> visited, int depth, bool save)
		{
			List<PropertyInfo> properties = InstanceProperties(vm.GetType());

			foreach (PropertyInfo prop in properties)
			{
				if (!prop.IsDefined(typeof(RestorablePropertyAttribute), true))
					continue;
				string key = prefix + prop.Name;
				if (save)
					SaveProperty(vm, prop, key);
				else
					RestoreProperty(vm, prop, key);
			}

			// Nested view models, read after the restore above so a restored child is the one visited.
			if (depth >= MaxDepth)
				return;
			foreach (PropertyInfo prop in properties)
			{
				if (!typeof(VMBase).IsAssignableFrom(prop.PropertyType))
					continue;
				object child;
				if (!TryGet(vm, prop, out child) || child == null || !visited.Add(child))
					continue;
				Walk(child, prefix + prop.Name + ".", visited, depth + 1, save);
			}
		}

		private void SaveProperty(object vm, PropertyInfo prop, string key)
		{
			object value;
			if (!TryGet(vm, prop, out value))
				return;
			lock (_values)
			{
				if (value == null)
					_values.Remove(key);
				else
					_values[key] = value;
			}
		}

		private void RestoreProperty(object vm, PropertyInfo prop, string key)
		{
			object value;
			lock (_values)
			{
				if (!_values.TryGetValue(key, out value))
					return;
			}
			MethodInfo setter = prop.GetSetMethod(true);
			if (setter == null || !prop.PropertyType.IsInstanceOfType(value))
				return;
			try
			{
				setter.Invoke(vm, new[] { value });
			}
			catch (TargetInvocationException)
			{
				// The property refused the old value (e.g. it is no longer valid); keep the new state.
			}
		}

		private static bool TryGet(object vm, PropertyInfo prop, out object value)
		{
			value = null;
			MethodInfo getter = prop.GetGetMethod(true);
			if (getter == null)
				return false;
			try
			{
				value = getter.Invoke(vm, null);
				return true;
			}
			catch (TargetInvocationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Public, non-indexed instance properties; where a derived class hides a property with
		/// "new", only the most derived one is kept.
		/// </summary>
		private static List<PropertyInfo> InstanceProperties(Type type)
		{
			var byName = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);
			var order = new List<string>();
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (prop.GetIndexParameters().Length != 0)
					continue;
				PropertyInfo existing;
				if (!byName.TryGetValue(prop.Name, out existing))
				{
					byName.Add(prop.Name, prop);
					order.Add(prop.Name);
				}
				else if (prop.DeclaringType.IsSubclassOf(existing.DeclaringType))
				{
					byName[prop.Name] = prop;
				}
			}
			return order.Select(n => byName[n]).ToList();
		}

		private sealed class ReferenceComparer : IEqualityComparer<object>
		{
			internal static readonly ReferenceComparer Instance = new ReferenceComparer();

			public new bool Equals(object x, object y) => ReferenceEquals(x, y);

			public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
		}
	}
}

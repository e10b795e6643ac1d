// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welvidor.WPFAPI.Message
{
	/// <summary>
	/// A simple message bus. Recipients register actions for a message type; Send calls the
	/// actions registered for exactly the static type of the message. Recipients are held strongly
	/// until <see cref="UnRegister"/> is called.
	/// </summary>
	public class Messenger
	{
		private readonly object _lock = new object();
		private readonly Dictionary<Type, List<Registration>> _registrations = new Dictionary<Type, List<Registration>>();

		/// <summary>The process-wide messenger.</summary>
		public static Messenger Default { get; } = new Messenger();

		/// <summary>Registers <paramref name="action"/> of <paramref name="recipient"/> for messages of type TMessage.</summary>
		public void Register<TMessage>(object recipient, Action<TMessage> action)
		{
			if (recipient == null) throw new ArgumentNullException(nameof(recipient));
			if (action == null) throw new ArgumentNullException(nameof(action));

			lock (_lock)
			{
				List<Registration> list;
				if (!_registrations.TryGetValue(typeof(TMessage), out list))
				{
					list = new List<Registration>();
					_registrations.Add(typeof(TMessage), list);
				}
				list.Add(new Registration(recipient, action));
			}
		}

		/// <summary>
		/// Calls, in registration order, every action registered for exactly TMessage. Actions
		/// registered or removed while sending take effect from the next Send.
		/// </summary>
		public void Send<TMessage>(TMessage message)
		{
			Registration[] targets;
			lock (_lock)
			{
				List<Registration> list;
				if (!_registrations.TryGetValue(typeof(TMessage), out list))
					return;
				targets = list.ToArray();
			}
			foreach (Registration registration in targets)
				((Action<TMessage>)registration.Action)(message);
		}

		/// <summary>Removes every registration of the recipient, for all message types.</summary>
		public void UnRegister(object recipient)
		{
			if (recipient == null) return;

			lock (_lock)
			{
				foreach (Type type in _registrations.Keys.ToList())
				{
					List<Registration> list = _registrations[type];
					list.RemoveAll(r => ReferenceEquals(r.Recipient, recipient));
					if (list.Count == 0)
						_registrations.Remove(type);
				}
			}
		}

		private sealed class Registration
		{
			internal Registration(object recipient, Delegate action)
			{
				Recipient = recipient;
				Action = action;
			}

			internal object Recipient { get; }
			internal Delegate Action { get; }
		}
	}
}

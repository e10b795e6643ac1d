// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;

namespace Welvidor.WPFAPI.Message
{
	/// <summary>
	/// A simple message bus. Recipients register actions for a message type; Send calls the
	/// registered actions that take a message of that type. Recipients are held strongly until
	/// <see cref="UnRegister"/> is called.
	/// </summary>
	public class Messenger
	{
		private readonly List<(object Recipient, Delegate Action)> _registrations = new List<(object Recipient, Delegate Action)>();

		/// <summary>The process-wide messenger.</summary>
		public static Messenger Default { get; } = new Messenger();

		/// <summary>Registers <paramref name="action"/> of <paramref name="recipient"/> for messages of type TMessage.</summary>
		public void Register<TMessage>(object recipient, Action<TMessage> action)
		{
			_registrations.Add((recipient, action));
		}

		/// <summary>
		/// Calls, in registration order, every registered action that takes a TMessage. Actions
		/// registered or removed while sending take effect from the next Send.
		/// </summary>
		public void Send<TMessage>(TMessage message)
		{
			foreach (var registration in _registrations.ToArray())
				(registration.Action as Action<TMessage>)?.Invoke(message);
		}

		/// <summary>Removes every registration of the recipient.</summary>
		public void UnRegister(object recipient)
		{
			_registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient));
		}
	}
}

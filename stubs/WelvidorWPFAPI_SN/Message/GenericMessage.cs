// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.Message
{
	/// <summary>A message carrying its sender and a content of type T.</summary>
	public class GenericMessage<T>
	{
		public GenericMessage(object sender, T content)
		{
			Sender = sender;
			Content = content;
		}

		public object Sender { get; }

		public T Content { get; }
	}
}

// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
namespace Welvidor.WPFAPI.Message
{
	/// <summary>A message with a content of type T, made by a sender (not kept).</summary>
	public class GenericMessage<T>
	{
		public GenericMessage(object sender, T content)
		{
			Content = content;
		}

		public T Content { get; }
	}
}

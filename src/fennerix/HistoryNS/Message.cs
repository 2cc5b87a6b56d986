/*
 * Pairs one message's English and Japanese text as two readonly strings.
 */
namespace fennerix.HistoryNS
{
	public struct Message
	{
		public readonly string En;
		public readonly string Ja;

		public Message(string en, string ja)
		{
			En = en;
			Ja = ja;
		}
	}
}

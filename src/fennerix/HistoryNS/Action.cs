namespace fennerix.HistoryNS
{
	/// <summary>
	/// What a history entry records; History.From gives each its stored word.
	/// </summary>
	public enum Action
	{
		Download,
		Upload,
		Delete,
		Message
	}
}

namespace LibS3.ACL {
	/// <summary>
	/// DisplayName may be null, as servers may leave it out.
	/// </summary>
	public class Owner {
		public readonly string ID;
		public readonly string DisplayName;

		public Owner(string id, string displayName) {
			ID = id;
			DisplayName = displayName;
		}
	}
}

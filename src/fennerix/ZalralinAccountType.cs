namespace fennerix
{
	/// <summary>
	/// Brivelia is value zero, so it is the default for an unset field.
	/// </summary>
	enum ZalralinAccountType { Brivelia, Zalralin }
}

/*
 * Connection state of an account; Disconnected, value zero, is the default.
 */
namespace fennerix
{
	enum AccountState
	{
		Disconnected, Connecting, Connected
	}
}

/*
 * Single callback that hands an AccountCreator to its owner to create an account.
 */
namespace fennerix
{
	internal interface NewAccountListViewAccessor
	{
		void CreateAccount(AccountCreator accountCreator);
	}
}

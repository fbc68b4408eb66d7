// Stand-in for iOS's AddressBook framework: the app only keeps a reference of this type.
namespace AddressBook
{
	public class ABAddressBook
	{
	}
}

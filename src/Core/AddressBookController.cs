using System;
using AddressBook;
using Foundation;

namespace VELSARA.Core
{
	public class AddressBookController
	{
		static readonly AddressBookController instance = new AddressBookController();

		public static AddressBookController Instance
		{
			get { return instance; }
		}

		ABAddressBook addressBook;

		public ABAddressBook AddressBook
		{
			get
			{
				if (this.addressBook == null)
				{
					NSError error;
					this.addressBook = ABAddressBook.Create(out error);
				}
				return this.addressBook;
			}
		}

		/// <summary>Asks the user for access to the address book; the callback runs on the main thread.</summary>
		public void ConnectIfPossible(Action<bool, NSError> callback)
		{
			this.AddressBook.RequestAccess((granted, error) => this.AddressBook.BeginInvokeOnMainThread(() => callback(granted, error)));
		}

		public void AddListenerForAddressBookChanges(AddressBookListener listener)
		{
			this.AddressBook.ExternalChange += listener.OnAddressBookChanged;
		}
	}

	/// <summary>
	/// When the contacts are changed outside the app, finds the alarm central's emergency contact again for the main
	/// screen.
	/// </summary>
	public class AddressBookListener
	{
		readonly MainViewController controller;

		public AddressBookListener(MainViewController controller)
		{
			this.controller = controller;
		}

		public void OnAddressBookChanged(object sender, ExternalChangeEventArgs e)
		{
			this.controller.BeginInvokeOnMainThread(() =>
				{
					PersonController.NrdbEmergencyServerPerson = PersonController.Instance.GetPersonFromAddressBookByNumber(AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber);
				}
			);
		}
	}
}

using System.Linq;
using AddressBook;

namespace VELSARA.Core
{
	/// <summary>The contacts that the app keeps in the address book: one contact a number.</summary>
	public class PersonController
	{
		public const string EMERGENCY_CONTACT_NAME = "Emergency number";
		public const string TEST_NODE_CONTACT_NAME = "TORDAVAN test node";

		/// <summary>A contact of the address book as the app sees it.</summary>
		public class Person
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public string Number { get; set; }
		}

		static readonly PersonController instance = new PersonController();

		public static PersonController Instance
		{
			get { return instance; }
		}

		/// <summary>The alarm central's emergency contact, as last stored or found.</summary>
		public static Person NrdbEmergencyServerPerson { get; set; }

		/// <summary>The emergency contact that holds another number than the alarm central's, if there is one.</summary>
		public static Person TheExistingCustomEmergencyPerson
		{
			get
			{
				var alarmCentral = AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber;
				return Instance.People().Select(AsPerson).FirstOrDefault(p => p.Name == EMERGENCY_CONTACT_NAME && p.Number != alarmCentral);
			}
		}

		/// <summary>Adds the contact, in place of any that holds the same number.</summary>
		public void AddPersonToAddressBook(string name, string number)
		{
			this.RemovePersonWithPhoneNumber(number);
			var phones = new ABMutableStringMultiValue();
			phones.Add(number, ABPersonPhoneLabel.Main);
			var person = new ABPerson();
			person.FirstName = name;
			person.SetPhones(phones);
			Book.Add(person);
			Book.Save();
		}

		public void AddMyTORDAVAN208006969ToAddressBook(string number)
		{
			this.AddPersonToAddressBook(TEST_NODE_CONTACT_NAME, number);
		}

		public void RemoveTestNode()
		{
			this.RemovePersonWithPhoneNumber(TORDAVANConfig.TORDAVAN_PROXY_ALARM_CENTRAL_TEST_NODE_NUMBER);
		}

		public Person GetPersonFromAddressBookByNumber(string number)
		{
			return this.People().Select(AsPerson).FirstOrDefault(p => number != null && p.Number == number);
		}

		public void RemoveSpecificPersonFromAddressBook(string id)
		{
			this.Remove(this.People().Where(p => p.Id.ToString() == id));
		}

		public void RemovePersonWithPhoneNumber(string number)
		{
			this.Remove(this.People().Where(p => AsPerson(p).Number == number));
		}

		void Remove(System.Collections.Generic.IEnumerable<ABPerson> people)
		{
			foreach (var person in people.ToList())
			{
				Book.Remove(person);
			}
			Book.Save();
		}

		ABPerson[] People()
		{
			return Book.GetPeople();
		}

		static ABAddressBook Book
		{
			get { return AddressBookController.Instance.AddressBook; }
		}

		static Person AsPerson(ABPerson person)
		{
			return new Person { Id = person.Id.ToString(), Name = person.FirstName, Number = person.GetPhones() == null ? null : person.GetPhones().GetValues().FirstOrDefault() };
		}
	}
}

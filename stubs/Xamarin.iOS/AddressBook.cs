// Stand-in for iOS's AddressBook framework: the phone's contacts, kept in memory. Access is granted as the user
// would grant it; a change saved through one address book is an external change for the others, as on iOS.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AddressBook
{
	public class ExternalChangeEventArgs : EventArgs
	{
	}

	public class ABAddressBook : NSObject
	{
		static readonly List<ABPerson> people = new List<ABPerson> ();
		static readonly List<ABAddressBook> books = new List<ABAddressBook> ();
		static int lastId;

		ABAddressBook ()
		{
			lock (books)
				books.Add (this);
		}

		public static ABAddressBook Create (out NSError error)
		{
			error = null;
			return new ABAddressBook ();
		}

		public event EventHandler<ExternalChangeEventArgs> ExternalChange;

		public void RequestAccess (Action<bool, NSError> onCompleted)
		{
			Console.WriteLine ("[iOS] contacts access asked: allowed");
			onCompleted (true, null);
		}

		public ABPerson[] GetPeople ()
		{
			lock (people)
				return people.ToArray ();
		}

		public void Add (ABRecord record)
		{
			lock (people) {
				// Here the record gets its id and is shared with every address book at once; iOS
				// does both only on Save.
				record.Id = ++lastId;
				people.Add ((ABPerson)record);
			}
		}

		public void Remove (ABRecord record)
		{
			lock (people)
				people.Remove ((ABPerson)record);
		}

		public void Save ()
		{
			ABAddressBook[] others;
			lock (books)
				others = books.Where (b => b != this).ToArray ();
			foreach (var book in others)
				book.ExternalChange?.Invoke (book, new ExternalChangeEventArgs ());
		}
	}

	public class ABRecord : NSObject
	{
		public int Id { get; internal set; }
	}

	public class ABPerson : ABRecord
	{
		ABMultiValue<string> phones;

		public string FirstName { get; set; }

		public ABMultiValue<string> GetPhones () => phones;

		public void SetPhones (ABMultiValue<string> value) => phones = value;
	}

	public static class ABPersonPhoneLabel
	{
		public static NSString Main { get; } = new NSString ("_$!<Main>!$_");
	}

	public class ABMultiValue<T> : NSObject
	{
		internal readonly List<T> Values = new List<T> ();

		public T[] GetValues () => Values.ToArray ();
	}

	public class ABMutableStringMultiValue : ABMultiValue<string>
	{
		/// <summary>
		/// The label is ignored here; iOS keeps it with the value.
		/// </summary>
		public bool Add (string value, NSString label)
		{
			Values.Add (value);
			return true;
		}
	}
}

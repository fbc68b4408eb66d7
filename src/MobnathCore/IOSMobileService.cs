using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MobnathCore.DataClasses;
using VELSARA.Core.Communication;
using Mobile = MobnathCore.MobileAeroCore.Core.Mobile;

namespace MobnathCore
{
	/// <summary>
	/// The client of the mobile-registration server. The server keeps the number under the passphrase, makes a
	/// PIN and sends it to the number by SMS. Each request answers through its callback, off the main thread, with
	/// the exception or null.
	/// </summary>
	public class IOSMobileService : IWindMobileService
	{
		string passphrase;

		public void SetSecurePassphrase (string passphrase)
		{
			this.passphrase = passphrase;
		}

		public void SaveMobileNumber (string number, Action<Exception> callback)
		{
			this.Post ("/registration/number", new { passphrase, number }, () => Mobile.MobileNumber = number, callback);
		}

		/// <summary>
		/// A matching PIN makes the stage Validated; a wrong one comes back as the exception.
		/// </summary>
		public void IsCodeMatching (string pin, Action<Exception> callback)
		{
			this.Post ("/registration/pin", new { passphrase, pin }, () => Mobile.MobileRegisterStage = Stage.Validated, callback);
		}

		public void DeleteAllMobileKeyValues ()
		{
			Mobile.MobileNumber = null;
			Mobile.MobileRegisterStage = Stage.NotRegistered;
			this.Post ("/registration/delete", new { passphrase }, null, Report ("delete the number"));
		}

		/// <summary>
		/// Has the server stop sending the PIN: the number is confirmed.
		/// </summary>
		public void StopPinDelivery ()
		{
			this.Post ("/registration/unregister", new { passphrase }, null, Report ("stop the PIN delivery"));
		}

		static Action<Exception> Report (string what)
		{
			return (exception) =>
			{
				if (exception != null)
					Console.WriteLine ("Mobile registration: could not " + what + ": " + exception.Message);
			};
		}

		void Post (string path, object body, Action done, Action<Exception> callback)
		{
			new CxHttpClient ().PostAsync<JObject> (path, body).ContinueWith (task =>
			{
				Exception exception = task.Exception == null ? null : task.Exception.GetBaseException ();
				if (exception == null && done != null)
					done ();
				callback (exception);
			}, TaskScheduler.Default);
		}
	}
}

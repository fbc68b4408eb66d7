using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UIKit;
using VELSARA.Core.Communication;

namespace VELSARA
{
	/// <summary>
	/// Downloads the list of info videos from the server into UIStatics.infoVideos, then shows the first
	/// one's title and picture in the views given.
	/// </summary>
	public class VELSARA_DownloadInfoVideos
	{
		public VELSARA_DownloadInfoVideos (UIImageView image, UILabel title)
		{
			Download (image, title);
		}

		async void Download (UIImageView image, UILabel title)
		{
			try {
				UIStatics.infoVideos = await new CxHttpClient ().GetAsync<JArray> ("/videos");
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				Console.WriteLine ("Info videos not loaded: " + e.Message);
				title.Text = "Videa nejsou dostupná";
				return;
			}
			new VELSARA_LoadInfoVideos (image, title);
		}
	}

	/// <summary>Shows the first of the loaded info videos: its title and its picture.</summary>
	public class VELSARA_LoadInfoVideos
	{
		public VELSARA_LoadInfoVideos (UIImageView image, UILabel title)
		{
			if (UIStatics.infoVideos.Count == 0)
				return;
			var video = UIStatics.infoVideos[0];
			title.Text = (string)video["title"];
			image.Image = UIImage.FromBundle ((string)video["image"]);
		}
	}
}

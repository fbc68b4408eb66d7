// Stand-in for the info videos server: the list of the videos it offers, each a title and a picture.
namespace VELSARA.Server
{
	static class Videos
	{
		public static void Map (StubServer s)
		{
			var videos = new[] {
				new { title = "Jak volat tísňovou linku", image = "VELSARA/videoCall.png" },
				new { title = "První pomoc při nehodě", image = "VELSARA/videoFirstAid.png" }
			};
			s.Map ("GET", "/videos", (body, query) => videos);
		}
	}
}

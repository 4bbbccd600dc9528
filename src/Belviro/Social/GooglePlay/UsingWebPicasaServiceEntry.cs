namespace Belviro.Social.GooglePlay
{
	namespace UsingWebPicasaService
	{
		/// <summary>
		/// The "entry" of http://picasaweb.google.com/data/entry/api/user/{USERID}?alt=json, read
		/// after every "$" has been removed from the text, so "gphoto$thumbnail" arrives as
		/// gphotothumbnail.
		/// </summary>
		public class Entry
		{
			public Gphotouser gphotouser{ get; set; }
			public Gphotonickname gphotonickname{ get; set; }
			public Gphotothumbnail gphotothumbnail{ get; set; }

			/// <summary>
			/// Logs the user id, nickname and thumbnail address; missing parts are logged as empty.
			/// </summary>
			public void LogImportantFieldsToConsole()
			{
				string user = (gphotouser != null) ? gphotouser.t : string.Empty;
				string nickname = (gphotonickname != null) ? gphotonickname.t : string.Empty;
				string thumbnail = (gphotothumbnail != null) ? gphotothumbnail.t : string.Empty;

				Logging.Log("UsingWebPicasaService.Entry: user = " + user + ", nickname = " + nickname + ", thumbnail = " + thumbnail);
			}
		}

	} // EOC
} // EON

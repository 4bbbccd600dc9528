using System.Collections.Generic;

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
			public Id id{ get; set; }
			public Published published{ get; set; }
			public Updated updated{ get; set; }
			public List<Category> category{ get; set; }
			public Title title{ get; set; }
			public Summary summary{ get; set; }
			public List<Link> link{ get; set; }
			public List<Author> author{ get; set; }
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

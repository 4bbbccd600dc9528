using System.Collections.Generic;

namespace Belviro.Social.GooglePlay
{
	namespace GooglePlusPeopleMe
	{
		// This maps the result from https://www.googleapis.com/plus/v1/people/me

		public class Image
		{
			public string url{ get; set; }
		}

		public class RootObject
		{
			public Image image{ get; set; }
		}

	} // EOC

	namespace GooglePlusGetList
	{
		// This maps the result from https://www.googleapis.com/plus/v1/people/me/people/{collection}
		// requested with fields=nextPageToken,totalItems,items(id,displayName,url,image)

		public class Image
		{
			public string url{ get; set; }
		}

		public class Person
		{
			public string id{ get; set; }
			public string displayName{ get; set; }
			public Image image{ get; set; }
		}

		public class RootObject
		{
			public string nextPageToken{ get; set; }
			public List<Person> items{ get; set; }
		}

	} // EOC
} // EON

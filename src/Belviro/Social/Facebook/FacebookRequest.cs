using Belviro.Social.Common;

namespace Belviro.Social.Facebook
{
    /// <summary>
    /// Represents an individual request to the user. Contains the person from whom the request originated.
    /// </summary>
    public class FacebookRequest
	{
		public string Id;
		
		public UserInfo From;
		
		public string Data;
	}
}

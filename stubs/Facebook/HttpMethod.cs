// Stand-in for the Facebook Unity SDK (Facebook.HttpMethod): the Graph API request methods.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}

// Stand-in for the "Let's Tweet In Unity" Twitter OAuth helper (Twitter.RequestTokenResponse,
// Twitter.AccessTokenResponse): the response types that src/Twitter/TwitterCallbacks.cs names in its
// delegates. Nothing here fetches a token.
namespace Twitter
{
	public class RequestTokenResponse
	{
	}

	public class AccessTokenResponse
	{
	}
}

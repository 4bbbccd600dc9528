/*
 * Holds one Facebook app request: its id, its sender and its attached data string.
 */
namespace Belviro.Social.Facebook
{
    public class Request
    {
        public string Id;
        
        public UserInfo From;
        
        public string Data;
    }
}

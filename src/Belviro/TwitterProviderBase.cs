using System.Collections;

namespace Belviro
{
    /// <summary>
    /// Base for Twitter providers; subclasses override PostImage to post a tweet with an attached
    /// image.
    /// </summary>
    public abstract class TwitterProviderBase : ProviderBase
    {
        protected TwitterProviderBase()
        {
            
        }

        /// <summary>
        /// Takes a message and the full path and image name, e.g. '/User/UnityGuy/AwesomeGame/myImage.png' and updates twitter with the message and supplied image.
        /// </summary>
        /// <param name="message">Message string to be tweeted with the image.</param>
        /// <param name="pathToImage">char * path and image name to the image to attach to the tweet.</param>
        public virtual IEnumerator PostImage(string message, string pathToImage)
        {
            Logging.Log("TwitterProviderBase PostImage");
            yield return null;
        }
    }
}

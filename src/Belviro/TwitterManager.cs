using System.Collections.Generic;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Forwards Twitter actions to every registered Twitter provider.
    /// </summary>
    public class TwitterManager : ProviderManager
    {
        #region Static
        #endregion

        #region Fields
        #endregion

        #region Methods
        public TwitterManager()
        {
            
        }

        /// <summary>
        /// Takes a message and the full path and image name, e.g. '/User/UnityGuy/AwesomeGame/myImage.png' and updates twitter with the message and supplied image.
        /// </summary>
        /// <param name="message">Message string to be tweeted with the image.</param>
        /// <param name="pathToImage">char * path and image name to the image to attach to the tweet.</param>
        public void PostImage(string message, string pathToImage)
        {
            // Each provider posts on its own coroutine; nothing waits for them to finish, and no
            // result or error comes back to the caller.
            List<TwitterProviderBase> providers = AllProviders<TwitterProviderBase>();
            foreach (TwitterProviderBase provider in providers)
            {
                StartCoroutine(provider.PostImage(message, pathToImage));
            }
        }
        #endregion
    }
}

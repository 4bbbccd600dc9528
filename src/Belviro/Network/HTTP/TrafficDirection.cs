namespace Belviro.Network.HTTP
{
    /// <summary>
    /// Whether direction is for sending or receiving
    /// </summary>
    public enum TrafficDirection
    {
        /// <summary>
        /// Send is 0, so an unset direction reads as Send.
        /// </summary>
        Send,
        Receive
    }
}

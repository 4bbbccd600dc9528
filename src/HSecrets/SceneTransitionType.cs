namespace HSecrets
{
    /// <summary>
    /// Transition used when changing scenes
    /// </summary>
    public enum SceneTransitionType
    {
        /// <summary>
        /// Fade is 0, so an unset field means a fade, not None.
        /// </summary>
        Fade = 0,
        KeyHole = 1,
        None = 2
    }
}

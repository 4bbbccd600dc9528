namespace Belviro
{
    /// <summary>
    /// Sources of GameData
    /// </summary>
    public enum GameDataSource
    {
        /// <summary>
        /// None is 0 and is a distinct member from Default. An unset source reads as None.
        /// </summary>
        None,
        Default,
        PlayerPrefs,
        Cloud
    }
}

namespace Belviro.GameEvents
{
    /// <summary>
    /// Values are implicit: IgnoreGameObject is 0 and the default, and UseOther is 5. Inserting a
    /// member renumbers later ones, changing any integers already stored.
    /// </summary>
    public enum GameObjectBehaviour
    {
        /// <summary>
        /// Ignore the gameobject all together
        /// </summary>
        IgnoreGameObject,

        /// <summary>
        /// Use the sender as the parameter
        /// </summary>
        UseSender,

        /// <summary>
        /// Use the sender's parent as the parameter
        /// </summary>
        UseSenderParent,

        /// <summary>
        /// Use the translator as the parameter
        /// </summary>
        UseTranslator,

        /// <summary>
        /// Use the translator's parent as the parameter
        /// </summary>
        UseTranslatorParent,

        /// <summary>
        /// Use another gameobject as defined in the otherGameObject field
        /// </summary>
        UseOther
    }

}

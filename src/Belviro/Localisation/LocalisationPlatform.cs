/*
 * Serializable platform choice; Neutral is 0, so it is the default value.
 */
using System;

namespace Belviro.Localisation
{
    [Serializable]
    public enum LocalisationPlatform
    {
        Neutral,
        Desktop,
        Mobile
    }
}

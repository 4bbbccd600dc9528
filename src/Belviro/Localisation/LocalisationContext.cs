/*
 * Serializable text contexts, Title to Tag, implicitly numbered 0 to 4 in declaration order.
 */
using System;

namespace Belviro.Localisation
{
    [Serializable]
    public enum LocalisationContext
    {
        Title,
        Subtitle,
        Tutorial, 
        MessageBox,
        Tag
    }
}

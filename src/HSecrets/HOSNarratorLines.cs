/*
 * Holds a fixed list of seven narrator text keys in order; the constructor builds a new list for
 * each instance.
 */
using System.Collections.Generic;
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class HOSNarratorLines
    {
        public List<string> NarratorNamedText;
        public HOSNarratorLines()
        {
            NarratorNamedText = new List<string>
            {
                "HOS_Narrator1",
                "HOS_Narrator2",
                "HOS_Narrator3",
                "HOS_Narrator4",
                "HOS_Narrator5",
                "HOS_Narrator6",
                "HOS_Narrator7"
            };
        }
    }
}

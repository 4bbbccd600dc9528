/*
 * Plain data holder for one narrator line: named and localised text, an item number, and the
 * HOSNarratorLineEvent it goes with.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSNarratorLine
    {
        public string NamedText
        {
            get;
            set;
        }

        public string LocalisedText
        {
            get;
            set;
        }

        public int ItemNumber
        {
            get;
            set;
        }

        public HOSNarratorLineEvent GameEvent
        {
            get;
            set;
        }
    }
}

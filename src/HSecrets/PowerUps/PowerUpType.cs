using System;

namespace HSecrets.PowerUps
{
    /// <summary>
    /// This enum is serializable with explicit values 0 to 7, plus Invalid (-1) for no power-up.
    /// Members keep their numbers if reordered, and TimeFreeze, being 0, is the value of a
    /// default-initialised field.
    /// </summary>
    [System.Serializable]
    public enum PowerUpType
    {
        /// <summary>
        /// No power-up; outside the stored range, so no saved value changes.
        /// </summary>
        Invalid = -1,

        /// <summary>
        /// Pause the time for hidden objects being hunted.
        /// </summary>
        TimeFreeze = 0,

        /// <summary>
        /// Automatically points you in the direction of the next hidden object to be selected.
        /// </summary>
        HyperWatson = 1,

        /// <summary>
        /// Automatically selects the hidden object for you, once an hidden object has been selected.
        /// </summary>
        AutoFind = 2,

        /// <summary>
        /// Clears the hidden object board.
        /// </summary>
        CleanerSweep = 3,

        /// <summary>
        /// Adds extra seconds to the hunt timer.
        /// </summary>
        ExtraTime = 4,

        /// <summary>
        /// Acumulates time bonus as score.
        /// </summary>
        TimeForScore = 5,

        /// <summary>
        /// Multiplies each in round score gain.
        /// </summary>
        Boosted = 6,

        /// <summary>
        /// Adds X seconds to the timer when a new round starts.
        /// </summary>
        HeadStart = 7, 
    }

}

using System;

namespace Elrorel
{
    /// <summary>
    /// Enum for each state of play
    /// </summary>
    public enum PlayState
    {
        /// <summary>
        /// Implicit values run 0 to 4; reordering members changes them.
        /// </summary>
        rewind,
        playBackwards,
        paused,
        normalPlay,
        fastForward
    }
}

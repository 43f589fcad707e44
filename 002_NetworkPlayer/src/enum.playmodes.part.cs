/*
 * Names the three play modes: list, schedule and DMX.
 */
using System.Collections.Generic;

namespace NetworkPlayer
{
    public enum PlayModes
    { 
        List,
        Schedule,
        DMX
    }
}

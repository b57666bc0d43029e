using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Colours of an event's start time text by how far away the start is
    /// </summary>
    [Serializable]
    public class EventTimeColours
    {
        public Color Within2h = Color.white;
        public Color Within1h = Color.white;
        public Color Within15m = Color.white;
        public Color JustJumped = Color.white;
        public Color Jumped = Color.white;
        public Color Abandoned = Color.white;
    }
}

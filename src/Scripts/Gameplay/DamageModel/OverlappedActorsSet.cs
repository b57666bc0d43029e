/*
 * Names a hash set of actors, so each actor appears at most once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class OverlappedActorsSet : HashSet<BritetoActor> { }
}

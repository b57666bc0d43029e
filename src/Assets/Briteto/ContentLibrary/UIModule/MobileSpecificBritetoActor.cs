/*
 * Binds the mobile-specific object wrapper to BritetoActor so it can be serialized.
 */
using System;
using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{

    [Serializable]
    public class MobileSpecificBritetoActor : MobileSpecificObject<BritetoActor>
    {
    }
}

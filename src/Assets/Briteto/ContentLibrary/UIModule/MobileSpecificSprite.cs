/*
 * Serializable version of the mobile-specific object wrapper whose stored item is a Sprite.
 */
using Rewired;
using System;
using Briteto;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
    [Serializable]
    public class MobileSpecificSprite : MobileSpecificObject<Sprite>
    {

    }
}

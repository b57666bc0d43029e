/*
 * Holds one serialized value of type T for each console and standalone input setup, and picks
 * which one to show for a given controller. The two GetItem overloads map the platform input type
 * and the Rewired ControllerType onto three of these fields. Keyboard or mouse gives
 * KeyboardMouseWin, a joystick or generic controller gives GenericController, and anything else
 * gives None. The other console and desktop fields are reached only by direct access or by
 * subclasses overriding the virtual lookups.
 */
using Rewired;
using System;
using Briteto;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{

    public abstract class ConsoleControllerGlyph<T>
    {
        [SerializeField] public T None;

        [Header("Console")]
        [SerializeField] public T Playstation4;
        [SerializeField] public T XboxOne;
        [SerializeField] public T Switch;
        [SerializeField] public T N3DS;

        [Header("Standalone")]
        [SerializeField] public T KeyboardMouseWin;
        [SerializeField] public T KeyboardMouseOSX;
        [SerializeField] public T KeyboardMouseLinux;
        [SerializeField] public T GenericController;

        public virtual T GetDefaultItem()
        {
            return KeyboardMouseWin;
        }

        public virtual T GetItem(PlatformInputControllerType controllerType)
        {
            switch (controllerType)
            {
                case PlatformInputControllerType.KeyboardMouse:
                    return KeyboardMouseWin;
                case PlatformInputControllerType.GenericController:
                    return GenericController;
                default:
                    return None;
            }
        }

        public virtual T GetItem(ControllerType controllerType)
        {
            switch (controllerType)
            {
                case ControllerType.Joystick:
                    return GenericController;
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    return KeyboardMouseWin;
                default:
                    return None;
            }
        }
    }
}

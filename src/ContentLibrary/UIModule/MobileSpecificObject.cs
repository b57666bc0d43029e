/*
 * Unity-object variant of the mobile-specific item that can pull a component out of the stored
 * object.
 */
using System;
using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{

	public abstract class MobileSpecificObject<TObject> : MobileSpecificItem<TObject>
        where TObject : UnityEngine.Object
    {
        /// <summary>
        /// If the stored object is itself a TComponent, it is returned. If it is a GameObject, that
        /// object's TComponent is looked up. Otherwise the result is null.
        /// </summary>
        public TComponent GetComponent<TComponent>() where TComponent : Component
        {
            TObject item = GetItem<TObject>();
            TComponent component = item as TComponent;

            if (item is GameObject)
            {
                component = (item as GameObject).GetComponent<TComponent>();
            }
            return component;
        }

        /// <summary>
        /// Casts the stored item and yields null when it is not a TClass.
        /// </summary>
        protected TClass GetItem<TClass>() where TClass : UnityEngine.Object
        {
            return GetItem() as TClass;
        }
    }
}

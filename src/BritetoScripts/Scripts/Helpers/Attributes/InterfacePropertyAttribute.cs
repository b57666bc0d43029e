/*
 * Marks a field or property with the interface type it is meant to hold, for an inspector drawer
 * to read.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public class InterfacePropertyAttribute : PropertyAttribute
    {
        public Type InterfaceType { get; private set; }

        public InterfacePropertyAttribute( Type interfaceType )
        {
            if( interfaceType.IsInterface )
            {
                InterfaceType = interfaceType;
            }
            else
            {
                // For a type that is not an interface the error is logged and InterfaceType stays
                // null.
                Debug.LogError( "type: " + interfaceType.Name + " is not an interface" );
            }
        }
    }
}

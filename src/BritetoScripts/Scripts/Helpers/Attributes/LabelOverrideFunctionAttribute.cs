/*
 * Names a method whose result supplies a member's inspector label; without an argument the name
 * defaults to ToString.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public class LabelOverrideFunctionAttribute : PropertyAttribute
    {
        public string MethodName { get; private set; }

        public LabelOverrideFunctionAttribute( string function = "ToString" )
        {
            MethodName = function;
        }
    }
}

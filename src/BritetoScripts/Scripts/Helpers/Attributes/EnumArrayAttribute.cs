/*
 * Marks a field or property with an enum type for an inspector drawer; the constructor also
 * records whether that enum carries [Flags].
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Briteto.ContentLibrary
{
	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
	public class EnumArrayAttribute : PropertyAttribute
	{
		public Type EnumType { get; private set; }
		public bool IsFlags { get; private set; }

		public EnumArrayAttribute( Type enumType )
		{
			if( enumType.IsEnum )
			{
				if( enumType.GetCustomAttributes( typeof( FlagsAttribute ), true ).Length > 0 )
				{
					IsFlags = true;
				}

				EnumType = enumType;
			}
			else
			{
				// For a non-enum type the error is logged, and EnumType and IsFlags stay unset.
				Debug.LogError( "type: " + enumType.Name + " is not an Enum" );
			}
		}
	}

}

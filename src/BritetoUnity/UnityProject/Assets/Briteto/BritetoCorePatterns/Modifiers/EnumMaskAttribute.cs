/*
 * Field-only PropertyAttribute with no data, used purely as a marker.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field)]
public class EnumMaskAttribute : PropertyAttribute
{
    public EnumMaskAttribute()
    { 
    }
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;



namespace Briteto.ContentLibrary
{
	/// <summary>
	/// BritetoStatus system, structs hold information about how a status' value should be applied/removed from a MonoBehavior, 
	/// through a ValueHolder which returns the value using the definition as a parameter.
	/// The value should returned as a float, the value is then applied as described in the definition:
	/// 1. With a value/valuePerSec calculation mode, the value is added or multiplied to the existing MonoBehavior value per frame.
	/// 2. With a delegate calculation mode, a delegate specified in the definition struct should return the computational value, from which the resulting effect should be called.
	/// The definition is stored in the status effect, and is linked to by name. The value is multiplied by 0-1, depending on how long the effect has been active.
	/// The time def is defined as a float curve, too.
	/// After the time def is reached, the effect is finished and it is removed. 
	/// Value can be applied like a boolean, replacing the original value specified.
	/// </summary>
	public enum StatusEffectStackMode
	{
		Stack,

		Replace
	}



	public enum StatusEffectValueCalculationMode
	{
		Value,

		ValuePerSecond,

		Delegate
	}



	public enum StatusEffectAccumulationMode
	{
		Boolean,

		Multiply,

		Add,

		Max,

		Min,

		Scalar,
	}
}

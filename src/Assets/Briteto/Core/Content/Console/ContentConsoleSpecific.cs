/*
 * Holds one serialized value per target platform and one per named login slot, so assets can be
 * picked in the Inspector. ConsoleSpecificItem stores the platform slots and GetItem reads from
 * them. ConsoleSpecificObject narrows that value to Unity objects and can pull a typed component
 * out of a GameObject. LoginUserItem keeps the login slot set, and empty serializable subclasses
 * fix its type argument for common Unity and Briteto types.
 */
using System;

using UnityEngine;

using Briteto;
using Briteto.ContentLibrary;

namespace Briteto.ContentLibrary
{
	public abstract class ConsoleSpecificItem<T>
	{
		[Header("Console")]
		[SerializeField]
		public T Playstation4;

		[SerializeField]
		public T XboxOne;

		[SerializeField]
		public T Switch;

		[SerializeField]
		public T N3DS;

		[Header("Standalone")]
		[SerializeField]
		public T Windows;

		[SerializeField]
		public T Mac;

		[SerializeField]
		public T Linux;

		[SerializeField]
		public T Other;

		/// <summary>
		/// Returns the Windows slot in every case and reads none of the other platform fields, so
		/// every lookup through the subclasses resolves to Windows.
		/// </summary>
		public T GetItem()
		{
			return this.Windows;
		}
	}

	public abstract class ConsoleSpecificObject<TObject> : ConsoleSpecificItem<TObject> where TObject : UnityEngine.Object
	{
		/// <summary>
		/// Casts the Windows slot with as, giving null rather than throwing when the stored object
		/// is not a TClass.
		/// </summary>
		protected TClass GetItem<TClass>() where TClass : UnityEngine.Object
		{
			return base.GetItem() as TClass;
		}

		/// <summary>
		/// Get a component from the GameObject assigned to the currently assigned console item.
		/// @note You can also use this as a way to assign a typed component for objects that can't be assigned in Unity Inspector.
		/// </summary>
		public TComponent GetComponent<TComponent>() where TComponent : UnityEngine.Component
		{
			// If the slot holds the component itself, the as cast already yields it. A GameObject
			// is instead searched with GetComponent, which gives null when it has no such
			// component. Any other object type gives null.
			TObject item = this.GetItem<TObject>();
			TComponent component = item as TComponent;

			if(item is UnityEngine.GameObject)
			{
				component = (item as UnityEngine.GameObject).GetComponent<TComponent>();
			}

			return component;
		}
	}

	/// <summary>
	/// Each of these empty subclasses closes the generic type with one argument and is marked
	/// Serializable, so it can be declared as a field and filled in the Inspector.
	/// </summary>
	[System.Serializable]
	public class LoginUserComponent : LoginUserObject<UnityEngine.MonoBehaviour>
	{

	}

	[System.Serializable]
	public class LoginUserObject : LoginUserObject<UnityEngine.Object>
	{

	}

	[System.Serializable]
	public class LoginUserGameObject : LoginUserObject<UnityEngine.GameObject>
	{

	}

	[System.Serializable]
	public class LoginUserSelectable : LoginUserObject<UnityEngine.UI.Selectable>
	{

	}

	[System.Serializable]
	public class LoginUserTransform : LoginUserObject<UnityEngine.Transform>
	{

	}

	[System.Serializable]
	public class LoginUserBritetoActor : LoginUserObject<BritetoActor>
	{

	}

	[System.Serializable]
	public class LoginUserBritetoBehaviour : LoginUserObject<BritetoBehaviour>
	{

	}

	/// <summary>
	/// One serialized slot of type T per login name; they are protected, so only subclasses can
	/// read them.
	/// </summary>
	public abstract class LoginUserItem<T>
	{
		[SerializeField]
		protected T ahall;
		[SerializeField]
		protected T ahawkin;
		[SerializeField]
		protected T ahill;
		[SerializeField]
		protected T alee;
		[SerializeField]
		protected T amcintosh;
		[SerializeField]
		protected T bmcintosh;
		[SerializeField]
		protected T broscoe;
		[SerializeField]
		protected T builder;
		[SerializeField]
		protected T cchong;
		[SerializeField]
		protected T creal;
		[SerializeField]
		protected T ctaylor;
		[SerializeField]
		protected T dbailey;
		[SerializeField]
		protected T dking;
		[SerializeField]
		protected T dmacdonald;
		[SerializeField]
		protected T dmcintosh;
		[SerializeField]
		protected T fteaguemoore;
		[SerializeField]
		protected T hlim;
		[SerializeField]
		protected T jcostello;
		[SerializeField]
		protected T jholcombe;
		[SerializeField]
		protected T pclarke;
		[SerializeField]
		protected T rau;
		[SerializeField]
		protected T rloo;
		[SerializeField]
		protected T rmcdonaldnyland;
		[SerializeField]
		protected T scharlton;
		[SerializeField]
		protected T snewport;
		[SerializeField]
		protected T srogers;
		[SerializeField]
		protected T swhite;
		[SerializeField]
		protected T tarnold;
		[SerializeField]
		protected T thollitt;
		[SerializeField]
		protected T tvo;
		[SerializeField]
		protected T wbyrden;
		[SerializeField]
		protected T whiggins;
	}

	public abstract class LoginUserObject<TObject> : LoginUserItem<TObject> where TObject : UnityEngine.Object
	{

	}

	/// <summary>
	/// Same slot set for value types, where the UnityEngine.Object constraint of LoginUserObject
	/// does not apply.
	/// </summary>
	public abstract class LoginUserStruct<TStruct> : LoginUserItem<TStruct> where TStruct : struct
	{

	}
}

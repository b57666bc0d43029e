/*
 * Holds a serialized array of rows of type T and can rebuild it from comma-separated text. The
 * first line names public fields of T, and each later line becomes one new T whose fields are set
 * by converting each cell with the field type's TypeConverter.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;

namespace Briteto.ContentLibrary
{
	public abstract class ScriptableObjectDatatableBase : ScriptableObject
	{

	}

	public class ScriptableObjectDatatable<T> : ScriptableObjectDatatableBase where T : class, new()
	{
		[Header("Datatable")]
		[SerializeField]
		[LabelOverrideFunction("GetDataItemLabel")]
		private T[] data;
		protected T[] Data { get { return this.data; } }

		/// <summary>
		/// Returns null, the default for the class type T, when the index fails the range check.
		/// </summary>
		public T GetData(int index)
		{
			T d = default(T);

			if(index.IsInRange(0, this.data.Length))
				d = this.data[index];
			
			return d;
		}

		public int GetDataCount()
		{
			return this.data.Length;
		}

		public void ParseData(string text)
		{
			string[] lines = text.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
			// With only a header line or no non-empty lines at all, the existing data is kept
			// unchanged.
			if(lines.Length > 1)
			{
				string[] keys = lines[0].Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
				FieldInfo[] fieldInfo = new FieldInfo[keys.Length];
				TypeConverter[] converters = new TypeConverter[keys.Length];

				Type t = typeof(T);
				for(int i = 0; i < keys.Length; i++)
				{
					// An unmatched key leaves a null slot, so that column is skipped in every row.
					fieldInfo[i] = t.GetField(keys[i]);
					if(fieldInfo[i] == null)
					{
						Debug.LogError("Missing Property for Key: " + keys[i]);
						continue;
					}

					converters[i] = TypeDescriptor.GetConverter(fieldInfo[i].FieldType);
				}

				List<T> list = new List<T>();

				for(int i = 1; i < lines.Length; i++) 
				{
					// Empty cells are kept here so later cells are not shifted into the wrong
					// column, eg header "name,hp" and row "Bat,5" set name to Bat and hp to 5.
					string[] values = lines[i].Split(new char[]{','});
					T datatableRow = new T();

					// Cells beyond the header are ignored, and fields with no cell keep whatever
					// new T gave them.
					for(int j = 0; j < values.Length && j < fieldInfo.Length; j++)
					{
						if(fieldInfo[j] != null && converters[j] != null)
						{
							try
							{
								object value = converters[j].ConvertFromString(values[j]);

								fieldInfo[j].SetValue(datatableRow, value);
							}
							catch(Exception)
							{
								Debug.LogErrorFormat("Unable to convert \"{0}\" to {1}", values[j], fieldInfo[j].FieldType.ToString());
							}
						}
						else
						{
							Debug.LogError("Can't convert types");
						}
					}

					list.Add(datatableRow);
				}

				this.data = list.ToArray();
			}
		}
	}
}

/*
 * Describes the spreadsheet columns of a data type by reflecting over its string and Sprite
 * properties. It then reads each row object's display text, image, sort key and exclusion state
 * through those descriptions. SpreadsheetItemData holds one column: its names, sort and visibility
 * flags and size overrides come from attributes, and optional companion methods named after the
 * property supply custom sort values and exclusion checks. SpreadsheetItemDataTemplate builds the
 * columns for each declaring class once, keeps them in static dictionaries, and hands out a
 * base-class-first array for each requested type. Callers fetch a template first, then call the
 * read methods with row objects of that type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Briteto.Spreadsheet
{
    /// <summary>
    /// One column; the reflection constructor derives its settings from a property, while the other
    /// constructor takes the attributes directly and looks up neither a property nor companion
    /// methods.
    /// </summary>
    public sealed class SpreadsheetItemData
    {
        /// <summary>
        /// Text that GetValueString returns when the value can't be read or its text is null or
        /// empty.
        /// </summary>
        public static readonly string DefaultInvalidDisplayValue = "-";

        private PropertyInfo propertyInfo;
        private ItemNameAttribute itemNameAttribute;
        private MethodInfo customSortMethodInfo;
        /// <summary>
        /// Set only through SetCustomMethodInfo; when present it replaces the property read in
        /// GetValueString, GetValueImage and ValueType.
        /// </summary>
        private MethodInfo customStringMethodInfo;
        /// <summary>
        /// Found by name in the reflection constructor and kept only if it returns bool.
        /// </summary>
        private MethodInfo customExclusionCheckInfo;

        public int Id;
        /// <summary>
        /// Passed as the single argument to the custom string method, and to the custom sort method
        /// only when it is not null.
        /// </summary>
        public object CustomParameterData { get; set; }

        public bool CanSort { get; set; }
        public bool SortAscending { get; set; }
        /// <summary>
        /// Captured once in the reflection constructor, so it still holds the initial direction
        /// after SortAscending is changed.
        /// </summary>
        public bool SortAscendingDefault { get; private set; }
        public bool CanChangeVisibility { get; set; }

        public bool VisibleData { get; set; }
        /// Defines if the data in this item is provided pre-localised or if it should be localised on the content creation. 
        public bool LocalisedData { get; set; }
        public bool VisibleCategory { get; set; }
        /// <summary>
        /// Written only by CheckExclusionFlags and false until that runs.
        /// </summary>
        public bool Excluded { get; private set; }
        /// <summary>
        /// These are (-1, -1) unless a MinimumSizeAttribute or PreferredSizeAttribute supplies a
        /// size; being readonly, only constructors can set them.
        /// </summary>
        public readonly Vector2 OverrideElementMinSize = -Vector2.one;
        public readonly Vector2 OverrideElementPreferredSize = -Vector2.one;

        /// <summary>
        /// Every one of the four attribute arguments is dereferenced, so none may be null.
        /// </summary>
        public SpreadsheetItemData(ItemNameAttribute itemNameAttributem, FilterDisplayAttribute filterDisplayAttribute, MinimumSizeAttribute minimumSize, PreferredSizeAttribute preferredSize, int id)
        {
            itemNameAttribute = itemNameAttributem;
            Id = id;
            CanSort = filterDisplayAttribute.CanSort;
            VisibleData = filterDisplayAttribute.VisibleData;
            CanChangeVisibility = filterDisplayAttribute.CanChangeVisibility;
            VisibleCategory = filterDisplayAttribute.VisibleCategory;
            LocalisedData = filterDisplayAttribute.LocalisedData;
            SortAscending = !filterDisplayAttribute.SortDesending;
            OverrideElementMinSize = new Vector2(minimumSize.Width, minimumSize.Height);
            OverrideElementPreferredSize = new Vector2(preferredSize.Width, preferredSize.Height);
        }

        /// <summary>
        /// Replaces both custom methods and the parameter in one call; a null method makes that
        /// purpose fall back to the property read.
        /// </summary>
        public void SetCustomMethodInfo(MethodInfo customStringMethod, MethodInfo customSortMethod, object customParameterData = null)
        {
            customSortMethodInfo = customSortMethod;
            customStringMethodInfo = customStringMethod;
            CustomParameterData = customParameterData;
        }

        public SpreadsheetItemData(PropertyInfo propertyInfo, int id)
        {
            this.propertyInfo = propertyInfo;
            Id = id;

            // Settings apply only when exactly one FilterDisplayAttribute is found, inherited ones
            // included; zero or several fall back to the defaults in the else branch.
            var attributes = propertyInfo.GetCustomAttributes(typeof(FilterDisplayAttribute), true) as FilterDisplayAttribute[];
            if (1 == attributes.Length)
            {
                var filterDisplayAttribute = attributes[0];
                CanChangeVisibility = filterDisplayAttribute.CanChangeVisibility;
                CanSort = filterDisplayAttribute.CanSort;
                VisibleData = filterDisplayAttribute.VisibleData;
                VisibleCategory = filterDisplayAttribute.VisibleCategory;
                LocalisedData = filterDisplayAttribute.LocalisedData;
                SortAscending = !filterDisplayAttribute.SortDesending;
            }
            else
            {
                CanChangeVisibility = true;
                CanSort = true;
                VisibleData = true;
                VisibleCategory = true;
                LocalisedData = false;
                SortAscending = true;
            }

            SortAscendingDefault = SortAscending;

            // Left null when missing, so the name getters fall back to the property name.
            var itemNameAttributes = propertyInfo.GetCustomAttributes(typeof(ItemNameAttribute), true) as ItemNameAttribute[];
            if (1 == itemNameAttributes.Length)
            {
                itemNameAttribute = itemNameAttributes[0];
            }

            var minimumSizes = propertyInfo.GetCustomAttributes(typeof(MinimumSizeAttribute), true) as MinimumSizeAttribute[];
            if (1 == minimumSizes.Length)
            {
                var minimumSize = minimumSizes[0];
                OverrideElementMinSize = new Vector2(minimumSize.Width, minimumSize.Height);
            }

            var preferredSizes = propertyInfo.GetCustomAttributes(typeof(PreferredSizeAttribute), true) as PreferredSizeAttribute[];
            if (1 == preferredSizes.Length)
            {
                var preferredSize = preferredSizes[0];
                OverrideElementPreferredSize = new Vector2(preferredSize.Width, preferredSize.Height);
            }

            // A public instance method named after the property, such as Price_SortValue for a
            // Price property, supplies the sort key; a void one is dropped with a warning because
            // it yields nothing to compare.
            customSortMethodInfo = propertyInfo.DeclaringType.GetMethod(propertyInfo.Name + "_SortValue", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance);
            if (null != customSortMethodInfo && typeof(void) == customSortMethodInfo.ReturnType)
            {
                Debug.LogWarning(string.Format("{0}'s <b>{1}</b> custom sort function doesn't have a return type.", propertyInfo.DeclaringType.Name, propertyInfo.Name + "_SortValue"));
                customSortMethodInfo = null;
            }

            // CheckExclusionFlags passes no target object and one int argument, so the call
            // succeeds for a static method taking a single int.
            customExclusionCheckInfo = propertyInfo.DeclaringType.GetMethod(propertyInfo.Name + "_CheckExclusionFlags", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (null != customExclusionCheckInfo && typeof(bool) != customExclusionCheckInfo.ReturnType)
            {
                Debug.LogWarning(string.Format("{0}'s <b>{1}</b> custom exclusion check function should be a bool return type", propertyInfo.DeclaringType.Name, propertyInfo.Name + "_CheckExclusionFlags"));
                customExclusionCheckInfo = null;
            }
        }

        /// <summary>
        /// All four name getters return the attribute text when it is non-empty and the property
        /// name otherwise.
        /// </summary>
        public string FullName
        {
            get
            {
                string value = null == itemNameAttribute ? null : itemNameAttribute.FullName;
                if (false == string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return propertyInfo.Name;
            }
        }

        public string LongName
        {
            get
            {
                string value = null == itemNameAttribute ? null : itemNameAttribute.LongName;
                if (false == string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return propertyInfo.Name;
            }
        }

        public string ShortName
        {
            get
            {
                string value = null == itemNameAttribute ? null : itemNameAttribute.ShortName;
                if (false == string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return propertyInfo.Name;
            }
        }

        public string HiddenName
        {
            get
            {
                string value = null == itemNameAttribute ? null : itemNameAttribute.HiddenName;
                if (false == string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return propertyInfo.Name;
            }
        }

        /// <summary>
        /// Reports the custom string method's return type when one is set, because GetValueString
        /// and GetValueImage then read that method instead of the property.
        /// </summary>
        public Type ValueType
        {
            get
            {
                if (null != customStringMethodInfo)
                {
                    return customStringMethodInfo.ReturnType;
                }

                return propertyInfo.PropertyType;
            }
        }

        /// <summary>
        /// Any exception from the read is swallowed. A property that returns null or an empty
        /// string, or one that throws, all display as "-".
        /// </summary>
        public string GetValueString(object obj)
        {
            object result;

            try
            {
                if (null != customStringMethodInfo)
                {
                    // The custom method always receives exactly one argument, even when
                    // CustomParameterData is null.
                    result = customStringMethodInfo.Invoke(obj, new[] { CustomParameterData });
                }
                else
                {
                    result = propertyInfo.GetValue(obj, null);
                }
            }
            catch
            {
                result = null;
            }

            if (null != result && false == string.IsNullOrEmpty(result.ToString()))
            {
                return result.ToString();
            }

            return DefaultInvalidDisplayValue;
        }

        /// <summary>
        /// Reads the value the same way as GetValueString but returns the raw object cast to
        /// Sprite; an exception during the read gives null.
        /// </summary>
        public Sprite GetValueImage(object obj)
        {
            object result = null;

            try
            {
                if (null != customStringMethodInfo)
                {
                    result = customStringMethodInfo.Invoke(obj, new[] { CustomParameterData });
                }
                else
                {
                    result = propertyInfo.GetValue(obj, null);
                }
            }
            catch
            {
                result = null;
            }

            return (Sprite)result;
        }

        /// <summary>
        /// Returns the property value, or the custom sort method's result when one exists; any
        /// exception gives null, so code comparing sort keys must handle null.
        /// </summary>
        public object GetSortValue(object obj)
        {
            try
            {
                if (null == customSortMethodInfo)
                {
                    return propertyInfo.GetValue(obj, null);
                }
                else if (null == CustomParameterData)
                {
                    return customSortMethodInfo.Invoke(obj, null);
                }

                return customSortMethodInfo.Invoke(obj, new[] { CustomParameterData });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Recomputes Excluded from the flags on every call. With no check method the item is never
        /// excluded, and an exception is logged and also leaves it included.
        /// </summary>
        public void CheckExclusionFlags(int exclusionFlags)
        {
            try
            {
                if (null == customExclusionCheckInfo)
                {
                    Excluded = false;
                    return;
                }

                object result = customExclusionCheckInfo.Invoke(null, new object[] { exclusionFlags });
                Excluded = (bool)result;
            }
            catch (Exception e)
            {
                Debug.LogError("spreadsheet exclusion exception: " + e.ToString());
                Excluded = false;
            }
        }
    }

    /// <summary>
    /// SpreadsheetItemDataTemplate provides access to the SpreadsheetItemData attributes for a requested SpreadsheetData type.
    /// </summary>
    public static class SpreadsheetItemDataTemplate
    {
        /// <summary>
        /// Column lists keyed by the class that declares the properties, so a base class's columns
        /// are built once and reused for every derived type.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<SpreadsheetItemData>> s_cachedItemData = new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<SpreadsheetItemData>>();
        /// <summary>
        /// Flattened base-first arrays keyed by the requested type. GetDataTemplate returns these
        /// same array instances, so a change to an item's sort or visibility settings is seen by
        /// every caller.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type, SpreadsheetItemData[]> s_cachedArrays = new System.Collections.Generic.Dictionary<Type, SpreadsheetItemData[]>();

        /// <summary>
        /// Builds the template on the first request for T and returns the stored array afterwards.
        /// </summary>
        public static SpreadsheetItemData[] GetDataTemplate<T>() where T : ISpreadsheetData
        {
            Type dataType = typeof(T);

            if (false == s_cachedArrays.ContainsKey(dataType))
            {
                CacheItemData(dataType, false);
            }

            return s_cachedArrays[dataType];
        }

        private static void CacheItemData(Type type, bool forceRefresh)
        {
            // Also decides below whether the final array is assigned or added, since
            // Dictionary.Add throws on an existing key.
            bool hasCachedData = s_cachedArrays.ContainsKey(type);

            if (false == forceRefresh && hasCachedData)
            {
                return;
            }

            Type classType = type;
            System.Collections.Generic.List<Type> typeHierarchy = new System.Collections.Generic.List<Type>();

            // Walks up to System.Object, then reverses the list so base classes come first; the
            // flattened array therefore lists base-class columns before derived ones.
            do
            {
                typeHierarchy.Add(classType);
                classType = classType.BaseType;
            }
            while (null != classType);

            typeHierarchy.Reverse();

            // Inherited properties are included here, so the declaring-type check below is what
            // keeps classes that were already built from being rebuilt.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            PropertyInfo info;

            System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<SpreadsheetItemData>> cachedClassData = new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<SpreadsheetItemData>>();

            int propertiesLen = properties.Length;
            int index = 0;
            for (int i = 0; i < propertiesLen; ++i)
            {
                info = properties[i];

                // Only string and Sprite properties become columns.
                if (typeof(string) != info.PropertyType && typeof(Sprite) != info.PropertyType)
                {
                    continue;
                }

                // Ignore and ItemName are checked on the property itself, not inherited; a column
                // needs ItemName and must lack Ignore.
                if (info.IsDefined(typeof(IgnoreAttribute), false))
                {
                    continue;
                }

                if (false == info.IsDefined(typeof(ItemNameAttribute), false))
                {
                    continue;
                }

                // Even with forceRefresh, a class already in s_cachedItemData keeps its existing
                // list; only ClearDataCache removes it.
                if (s_cachedItemData.ContainsKey(info.DeclaringType))
                {
                    continue;
                }

                if (false == cachedClassData.ContainsKey(info.DeclaringType))
                {
                    cachedClassData.Add(info.DeclaringType, new System.Collections.Generic.List<SpreadsheetItemData>());
                }

                // Ids count from zero over the columns added in this pass only, so a derived
                // class's first new column gets id 0 even when base-class columns were built
                // earlier with their own ids starting at 0.
                cachedClassData[info.DeclaringType].Add(new SpreadsheetItemData(info, index++));
            }

            foreach (var kvp in cachedClassData)
            {
                Type declaringType = kvp.Key;

                if (s_cachedItemData.ContainsKey(declaringType))
                {
                    s_cachedItemData[declaringType] = kvp.Value;
                }
                else
                {
                    s_cachedItemData.Add(declaringType, kvp.Value);
                }
            }

            // Concatenates each class's list in hierarchy order; classes without columns add
            // nothing.
            System.Collections.Generic.List<SpreadsheetItemData> classData = new System.Collections.Generic.List<SpreadsheetItemData>();
            foreach (Type eachType in typeHierarchy)
            {
                if (s_cachedItemData.ContainsKey(eachType))
                {
                    classData.AddRange(s_cachedItemData[eachType]);
                }
            }

            if (hasCachedData)
            {
                s_cachedArrays[type] = classData.ToArray();
            }
            else
            {
                s_cachedArrays.Add(type, classData.ToArray());
            }
        }

        /// <summary>
        /// Unlike GetDataTemplate it accepts any type, without the ISpreadsheetData constraint, and
        /// rebuilds T's flattened array even when one exists.
        /// </summary>
        public static void ForceDataCache<T>()
        {
            CacheItemData(typeof(T), true);
        }

        /// <summary>
        /// Swaps in new dictionaries instead of clearing the old ones, so arrays already handed out
        /// stay intact while the next request rebuilds everything.
        /// </summary>
        public static void ClearDataCache()
        {
            s_cachedItemData = new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<SpreadsheetItemData>>();
            s_cachedArrays = new System.Collections.Generic.Dictionary<Type, SpreadsheetItemData[]>();
        }
    }
}

using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto {
    public static class ComponentExtensions {
        /// <summary>
        /// Instantiates the component's prefab under the parent and returns the copy's component.
        /// </summary>
        public static T InstantiatePrefab<T>(this T original, Transform parent = null) where T : Component {
            return UtilityGameObject.InstantiatePrefab(original, parent);
        }
    }
}

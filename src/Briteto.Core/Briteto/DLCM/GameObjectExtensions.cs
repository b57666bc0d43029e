using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto {
    public static class GameObjectExtensions {
        /// <summary>
        /// GetComponent that returns null instead of failing when the GameObject is null.
        /// </summary>
        public static T GetComponentSafely<T>(this GameObject gameObject) {
            return gameObject != null ? gameObject.GetComponent<T>() : default(T);
        }

        /// <summary>
        /// Whether the GameObject is a prefab asset, not an object in a loaded scene.
        /// </summary>
        public static bool IsPrefabInstance(this GameObject gameObject) {
            return !gameObject.scene.IsValid();
        }

        public static GameObject Instantiate(this GameObject original, Transform parent = null) {
            return UtilityGameObject.Instantiate(original, parent);
        }
    }
}

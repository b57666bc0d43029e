/*
 * Wraps Object.Instantiate so that every copy's transform is passed to ResetSelfSpace with the
 * original's transform straight after creation. The generic overloads then return a component of
 * type T from the copy's root object.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityGameObject
    {
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject retGo = Object.Instantiate(original, parent);
            // This runs after Instantiate has already applied the parent, so it acts on the copy
            // once it is in its new hierarchy.
            retGo.transform.ResetSelfSpace(original.transform);
            return retGo;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject retGo = Object.Instantiate(original.gameObject, position, rotation, parent);
            retGo.transform.ResetSelfSpace(original.transform);
            return retGo;
        }

        public static T InstantiatePrefab<T>(GameObject original, Transform parent = null) where T : Component
        {
            // The original is passed as a GameObject, so T need not be on it; the method looks for
            // T only on the copy.
            Transform retGoTransform = Object.Instantiate(original, parent).transform;
            retGoTransform.ResetSelfSpace(original.transform);

            // Searches only the copy's root object and returns null when it has no T.
            return retGoTransform.GetComponent<T>();
        }

        public static T InstantiatePrefab<T>(T original, Transform parent = null) where T : Component
        {
            Transform retGoTransform = Object.Instantiate(original.gameObject, parent).transform;
            retGoTransform.ResetSelfSpace(original.transform);

            return retGoTransform.GetComponent<T>();
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
        {
            Transform retGoTransform = Object.Instantiate(original.gameObject, position, rotation, parent).transform;
            retGoTransform.ResetSelfSpace(original.transform);

            return retGoTransform.GetComponent<T>();
        }
    }
}

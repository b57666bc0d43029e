/*
 * ScriptableObject asset, created from the Briteto asset menu, that holds a single instance cap
 * with a default of 10.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New AudioGroup.asset", menuName = "Briteto/Create Audio Group")]
public class AudioGroup : ScriptableObject
{
    public int maxInstances = 10;
}

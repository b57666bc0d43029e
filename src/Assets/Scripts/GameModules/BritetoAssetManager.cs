using UnityEngine;

namespace Briteto.ContentLibrary.AssetManagement
{
    /// <summary>
    /// Core manager BritetoGameManager creates right after the update manager.
    /// </summary>
    public class BritetoAssetManager : MonoBehaviour
    {
        public void Initialise()
        {
            // The app loads its assets from Resources and its scenes by name: there are no asset bundles to prepare.
        }
    }
}

/*
 * Wraps the MeshFilter and MeshRenderer on the same object so other code can swap the mesh,
 * material and palette texture of one rendered page. Awake caches both components, each setter
 * writes straight through to them, and OnDestroy clears the mesh and material.
 */
using UnityEngine;

namespace Briteto.CIMED {

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class CIMMeshPage : BritetoBehaviour {

        private MeshFilter myMeshFilter = null;
        private MeshRenderer myMeshRenderer;

        protected override void Awake() {

            base.Awake();
            myMeshFilter = GetComponent<MeshFilter>();
            myMeshRenderer = GetComponent<MeshRenderer>();

        }
        
        protected override void OnEnable() {

        }

        protected override void OnDisable() {
            
        }

        protected override void OnDestroy() {

            base.OnDestroy();

            myMeshFilter.mesh = null;
            myMeshRenderer.material = null;
        }


        public void SetMesh(Mesh mesh) {
            myMeshFilter.mesh = mesh;
        }

        public void SetMaterial(Material material) {
            myMeshRenderer.material = material;
        }

        /// <summary>
        /// Going through renderer.material makes Unity give this renderer its own material instance
        /// before _PaletteTex is set, so other renderers sharing the material are left alone.
        /// </summary>
        public void SetPaletteTexture(Texture2D paletteTexture) {
            myMeshRenderer.material.SetTexture("_PaletteTex",paletteTexture);
        }
        
    }
}

/*
 * Plays an animation from a CIM text asset by keeping one child CIMMeshPage per mesh page and
 * giving each page the mesh and material of the current frame. Awake loads the page prefab, and
 * Refresh parses the asset and rebuilds the child pages. Start then builds materials before
 * Initialise picks the starting sequence, because changing frame reads the material array.
 * UpdateScript moves to the next cell on a timer, and while the object is visible
 * RefreshToCurrentCell applies that cell's frame and recentres the transform on the cell's centre
 * point. Material copies are cached in a static list that every instance shares.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.CIMED {

    /// <summary>
    /// ExecuteInEditMode makes Awake, Start and the rest run in the editor too, so pages and
    /// materials are created there as well; both get DontSave, so they are not written into the
    /// scene.
    /// </summary>
    [ExecuteInEditMode]
    public class CIMMesh : BritetoBehaviour {
        [SerializeField]
        private TextAsset cimFile = null;

        [SerializeField]
        private bool isPalette = false;

		public TextAsset CIMFile { get { return cimFile; } }

        /// <summary>
        /// Loaded in Awake; when the load finds nothing, Refresh still parses the asset but spawns
        /// no pages.
        /// </summary>
        private GameObject cimMeshPagePrefab = null;

        private CIM cim = null;

        /// <summary>
        /// Seconds since the last cell change; it is set back to zero rather than reduced, so any
        /// overshoot past a cell's time is dropped.
        /// </summary>
        private float animationTimer = 0.0f;

        private int currentSequenceIndex = 0;
        private int currentCellIndex = 0;

        /// <summary>
        /// Part of the material cache key and the value written into each material's _PaletteIndex;
        /// only CreateMaterials reads it.
        /// </summary>
        private int paletteIndex = 0;

        /// <summary>
        /// While false, cells keep advancing in UpdateScript but meshes and position are not
        /// updated.
        /// </summary>
        private bool visibleOnScreen = false;

        public string initialSequenceName = null;

		private float changeSequenceTimer = 0.0f;

		/// <summary>
		/// Per-instance array in the same order as cim.Materials, filled by CreateMaterials in
		/// Start; frame material indices select from it.
		/// </summary>
		private Material[] materials = null;

		/// <summary>
		/// Static, so entries are shared by all instances and stay until
		/// ResetMaterialDataDictionary clears them.
		/// </summary>
		private static List<MaterialData> materialDataList = new List<MaterialData>();

		/// <summary>
		/// One cache entry: a material copy keyed by the CIM object's hash code, the material index
		/// within it and the palette index.
		/// </summary>
		private class MaterialData {
			public Material material = null;
			public int cimHashCode = 0;
			public int materialIndex = 0;
			public int paletteIndex = 0;
		}

        protected override void Awake() {

            cimMeshPagePrefab = Resources.Load<GameObject>("LibContent/CIM/CIMMeshPage");

            // Must follow the prefab load, because Refresh instantiates that prefab once per page.
            Refresh();

        }

        private void Start() {
            visibleOnScreen = true;
			// Must come before Initialise, because Initialise reaches ChangeFrame, which indexes
			// the materials array.
			CreateMaterials ();
            Initialise();
            BritetoBehaviourManager.AddUpdate(this,1000);
        }

        protected override void OnEnable() {

            BritetoBehaviourManager.AddUpdate(this,1000);

        }

        protected override void OnDisable() {

            BritetoBehaviourManager.RemoveUpdate(this);

        }

        protected override void OnDestroy() {

            base.OnDestroy();

            Finalise();
        }

        public override void UpdateScript() {

            if(cim == null) {
                return;
            }

            animationTimer += Time.deltaTime;

            CIM.Sequence seq = cim.GetSequence(currentSequenceIndex);
            if(seq != null) {
                float frequency = seq.AnimationFrequency;
                if(frequency != 0.0f) {            

                    // Example: frequency 10 gives 0.1 s per cell; a 0.25 s frame still advances
                    // only one cell, and then the timer restarts from zero. A frequency of 0 holds
                    // the current cell.
                    float timePerCell = 1.0f / frequency;

                    if(animationTimer > timePerCell) {
                        currentCellIndex++;

                        // Wraps back to the first cell, so every sequence loops.
                        if(currentCellIndex >= seq.cells.Length) {
                            currentCellIndex = 0;
                        }

                        if(visibleOnScreen) {
                            RefreshToCurrentCell();
                        }

                        animationTimer = 0.0f;
                    }
                }
            }
        }

        private void RefreshToCurrentCell() {

            CIM.Sequence seq = cim.GetSequence(currentSequenceIndex);
            if(seq != null) {
                CIM.Sequence.Cell cell = seq.cells[currentCellIndex];
                CIM.Frame frame = cim.GetFrameFromID(cell.FrameID);
				ChangeFrame(frame);
                float invTileWidth = 1.0f / cim.TileWidth;
                float invTileHeight = 1.0f / cim.TileHeight;
                // Offsets are in tile units. Example: Width 32, CentrePointX 10 and TileWidth 16
                // give (-10 + 16) / 16 = 0.375.
                float frameCentreOffsetX = (-(float)cell.CentrePointX + (float)frame.Width * 0.5f) * invTileWidth;
                float frameCentreOffsetY = (-(float)cell.CentrePointY + (float)frame.Height * 0.5f) * invTileHeight;
                // Y is negated. With Height 32, CentrePointY 20 and TileHeight 16 the offset is
                // -0.25, which gives a local y of 0.25.
                transform.localPosition = new Vector3(frameCentreOffsetX, -frameCentreOffsetY, 0.0f);
            }
        }

        private void ChangeFrame(CIM.Frame frame) {
			// Pages are matched to meshes by their position in child order, so there must be at
			// least as many CIMMeshPage children as the frame has meshes; Refresh spawns
			// MeshPageCount of them.
			CIMMeshPage[] cIMMeshPages = GetComponentsInChildren<CIMMeshPage> ();
			Mesh[] meshes = frame.Meshes;
			int[] materialIndices = frame.MaterialIndices;
			for (int i = 0; i < meshes.Length; ++i) {
				cIMMeshPages [i].SetMesh (meshes [i]);
				// MaterialIndices maps each mesh to the cached palette copy in materials, not to
				// cim.Materials.
				cIMMeshPages [i].SetMaterial (materials [materialIndices [i]]);
			}
		}

        //Can also call with this version using the sequence name (string) rather than on index
        public void ChangeSequence(string name) {
            if(cim != null) {
                int newSequenceIndex = cim.GetSequence(name);
                ChangeSequence(newSequenceIndex);
            }
        }

        //Set animation sequence used
        private void ChangeSequence(int sequenceIndex) {

            if(cim != null) {

                if(sequenceIndex >= 0) {

                    currentSequenceIndex = sequenceIndex;
                    animationTimer = 0.0f; //reset animation timer
                    // Restarting at cell 0 and refreshing at once shows the new sequence straight
                    // away, whether or not the object is visible.
                    currentCellIndex = 0;
                    RefreshToCurrentCell();

                } else {

                    //If we haven't given a valid sequence, assume CIM is just a single frame and set to first frame

                    CIM.Frame frame = cim.GetFrame(0);
                    ChangeFrame(frame);

                    //Need some code here repeated from above that fixes frame position
                    //  so that the origin is calculated correctly
                    //  NB Could call RefreshToCurrentCell() but that might start
                    //      looking for sequences in CIM that don't exist

                    float invTileWidth = 1.0f / cim.TileWidth;
                    float invTileHeight = 1.0f / cim.TileHeight;
                    // Uses the frame's own centre point, since no cell supplies one on this path.
                    float frameCentreOffsetX = (-(float)frame.CentrePointX + (float)frame.Width * 0.5f) * invTileWidth;
                    float frameCentreOffsetY = (-(float)frame.CentrePointY + (float)frame.Height * 0.5f) * invTileHeight;
                    transform.localPosition = new Vector3(frameCentreOffsetX, -frameCentreOffsetY, 0.0f);
                }
            }
        }


        public void Initialise() {

            currentSequenceIndex = 0;
            animationTimer = 0;

            ChangeSequence(initialSequenceName);

        }

        private void Finalise() {
            // Destroys every active CIMMeshPage that GetComponentsInChildren finds under this
            // object.
            foreach(CIMMeshPage meshPage in GetComponentsInChildren<CIMMeshPage>()) {
                DestroyObject(meshPage.gameObject);
			}
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it clears any
        /// spawned pages.
        /// </summary>
        private void Reset() {
            Finalise();

            cimMeshPagePrefab = Resources.Load<GameObject>("CIMMeshPage");
        }

        // Needs to be called to finalise spawned materials before exiting in order
        // to avoid some editor complaints
        public static void ResetMaterialDataDictionary() {
            // Only empties the cache list; materials already handed out stay with the instances
            // that hold them.
            materialDataList.Clear ();
        }

        public void Refresh() {

            if(cimFile != null) {

                // cim is replaced on each call; if parsing gives null, the method returns and the
                // existing pages are left in place.
                cim = CIM.CreateCIM(cimFile, isPalette);

                if(cim == null) {
                    return;
                }

                int numPages = cim.MeshPageCount;

                // Old pages are removed first so that repeated Refresh calls do not stack extra
                // children.
                Finalise();

                if(cimMeshPagePrefab != null) {
                    // The post-decrement loop runs exactly MeshPageCount times; a count of zero or
                    // less spawns nothing.
                    while(numPages-- > 0) {
                        GameObject go = GameObject.Instantiate(cimMeshPagePrefab);
                        go.hideFlags = HideFlags.DontSave;
                        // Passing false keeps the prefab's local transform relative to this object
                        // instead of keeping its world pose.
                        go.transform.SetParent(transform,false);
                    }
                }

            } else {
                Finalise();
            }
        }

        public Texture2D GetTexturePalette () {
            return cim.TexturePalette;
        }

        // Seems to be palette related
        public void SetPalette (Texture2D texturePaletteSource, int paletteIndexSource, int paletteIndexDest) {
            // Passes straight to the loaded CIM.
            cim.SetPalette (texturePaletteSource, paletteIndexSource, paletteIndexDest);
        }

        public void SetPaletteIndex(int newPaletteIndex) {
            paletteIndex = newPaletteIndex;
        }

        //Called by Unity when the renderer becomes visible
        private void OnBecameVisible() {
            visibleOnScreen = true;
        }

        //Called by Unity when the renderer becomes invisible
        private void OnBecameInvisible() {
            visibleOnScreen = false;
        }

		private void CreateMaterials() {
			if (cim == null) {
				return;
			}
			// One key object is reused on every pass; each stored entry is a new MaterialData, so
			// later changes to the key do not alter entries already stored.
			MaterialData materialDataKey = new MaterialData();
			MaterialData materialData = null;
			Material material = null;
			// A cache hit needs the same hash code from the CIM object, so whether instances share
			// materials depends on CIM's GetHashCode.
			materialDataKey.cimHashCode = cim.GetHashCode ();
			materialDataKey.paletteIndex = paletteIndex;
			materials = new Material[cim.Materials.Length];
			for (int i = 0; i < cim.Materials.Length; ++i) {
				materialDataKey.materialIndex = i;
				// Linear search of the whole shared list for each material.
				materialData = materialDataList.Find (x => x.cimHashCode == materialDataKey.cimHashCode && 
					x.materialIndex == materialDataKey.materialIndex && 
					x.paletteIndex == materialDataKey.paletteIndex);
				if (materialData == null) {
					// Copies the CIM's material so that setting _PaletteIndex leaves the source
					// material unchanged.
					material = Material.Instantiate (cim.Materials[i]);
					material.hideFlags = HideFlags.DontSave;
					material.SetFloat ("_PaletteIndex", paletteIndex);
					materialDataKey.material = material;
					materialDataList.Add (new MaterialData {
						material = material,
						cimHashCode = materialDataKey.cimHashCode,
						materialIndex = materialDataKey.materialIndex,
						paletteIndex = materialDataKey.paletteIndex
					});
				} else {
					material = materialData.material;
				}
				materials [i] = material;
			}
		}

    }
}

/*
 * Keeps one spawned palette object per team colour and hands their palette textures to CIM
 * instances. Awake stores itself in the static Instance and instantiates every prefab under this
 * transform, marking each copy and its child CIMMesh object DontSave so they are not written into
 * the scene. The static methods return null or do nothing while no instance exists.
 */
using UnityEngine;

namespace Briteto.CIMED {
    [ExecuteInEditMode]
    public class PaletteManager : BritetoBehaviour {

        //Current team colours (although at present also used for other objects) 
        public enum TeamColour {
            Red,
            Blue,
			Green,

            /// <summary>
            /// Count is not a colour. It bounds the loop in RefreshCIMPalettes.
            /// </summary>
            Count
        }

        [SerializeField]
        private  GameObject[] palettePrefabs = null;

        private  GameObject[] palettes = null;

        public static PaletteManager Instance { get; private set; }

        protected override void Awake() {

            base.Awake();

            Instance = this;

            palettes = new GameObject[palettePrefabs.Length];

            for(int i = 0; i < palettePrefabs.Length; ++i) {
                palettes[i] = GameObject.Instantiate(palettePrefabs[i]);
                palettes[i].hideFlags = HideFlags.DontSave;
                palettes[i].transform.SetParent(transform);
                palettes[i].GetComponentInChildren<CIMMesh>().gameObject.hideFlags = HideFlags.DontSave;
            }

        }

        protected override void OnEnable() {

        }

        protected override void OnDisable() {

        }

        protected override void OnDestroy() {
            base.OnDestroy();

            Instance = null;
        }



        private void CleanUp() {
            int numChildren = transform.childCount;
            while(numChildren-- > 0) {
                Transform child = transform.GetChild(0);

                Destroy(child.GetComponentInChildren<CIMMesh>().gameObject);
                Destroy(child.gameObject);
            }
        }

        public static Texture2D GetTexturePalette(TeamColour teamColour) {
            if ( Instance == null ) { 
                return null;
            }

            // Indexes palettes by enum value, so palettePrefabs must be ordered Red, Blue, Green
            // and hold at least Count entries, or this throws.
            return Instance.palettes[(int)teamColour].GetComponentInChildren<CIMMesh>().GetTexturePalette();
        }


        public static void RefreshCIMPalettes(CIM newCIM) {

            if ( Instance == null )  { return;  }

            Texture2D texturePalette = null;

            for(TeamColour teamColour = TeamColour.Red; teamColour < TeamColour.Count; teamColour++) {

                texturePalette = GetTexturePalette(teamColour);
                // Passes the colour's enum value plus one, so Red passes 1 and Green passes 3.
                newCIM.SetPalette(texturePalette,0,(int)teamColour+1);
            }
        }
    }
}

/*
 * Loads the built-in filter presets from an assigned JSON asset when the singleton wakes, then
 * marks every preset in the list as built in.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Briteto.VELNETIX {
    public class FilterManager : Singleton<FilterManager> {
        [Header("Filter Presets")]
        [SerializeField] private TextAsset builtInPresetsJson;

        public List<FilterPreset> builtInPresets = new List<FilterPreset>();

        protected override void Awake ()
        {
            base.Awake ();
            LoadBuiltInPresets ();
        }

        public void LoadBuiltInPresets ()
        {
            if (builtInPresetsJson != null)
            {
                builtInPresets = JsonConvert.DeserializeObject<List<FilterPreset>> (builtInPresetsJson.text);
            }

            // This runs even without an asset, so presets set in the Inspector are marked too.
            foreach (FilterPreset preset in builtInPresets)
            {
                preset.BuiltIn = true;
            }
        }
    }
}

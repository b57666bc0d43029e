// Stand-in for TextMesh Pro: TMP_SpriteAsset, a named set of sprites that rich text can show by name.
using System;
using System.Collections.Generic;
using UnityEngine;
namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
        [Serializable]
        public class SpriteCharacter { public string name; }

        public List<SpriteCharacter> spriteCharacterTable = new List<SpriteCharacter>();

        public int GetSpriteIndexFromName(string name) => spriteCharacterTable.FindIndex(s => s.name == name);
    }
}

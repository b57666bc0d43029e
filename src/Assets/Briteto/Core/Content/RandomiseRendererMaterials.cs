/*
 * Assigns materials from a fixed selection to groups of renderers by writing one slot of each
 * renderer's shared material array. RandomiseMaterialsPerGroup draws one selection index per
 * non-empty group, either on request or on each enable when the flag is set.
 * SelectMaterialForAllGroups gives every group the same clamped index instead. Each group names
 * which material slot it replaces.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
	public class RandomiseRendererMaterials : MonoBehaviour
	{	
		public string DebugID;
		[SerializeField]
		private bool randomiseOnEnabled = false;
		
		[Space]
		[SerializeField]
		protected Material[] materialSelection;
		[SerializeField]
		protected RendererGroup[] rendererGroups;

		public void OnEnable()
		{
			if(randomiseOnEnabled)
			{
				// select preset materials
				RandomiseMaterialsPerGroup();
			}
		}

		public Material GetMaterial(int index)
		{
			if(materialSelection == null) return null;
			// Gives null when there is no selection or when IsInRange rejects the index for the
			// bounds 0 and Length.
			if(!index.IsInRange(0, materialSelection.Length)) return null;

			return materialSelection[index];
		}

		public virtual void RandomiseMaterialsPerGroup()
		{
			if(materialSelection != null && rendererGroups != null)
			{
				int len = materialSelection.Length;
				if(len == 0)
					return;
				// There is one draw per non-empty group: with three materials and groups of two
				// renderers and one renderer, two draws happen, and both renderers of the first
				// group share one material.
				UtilityRandom.RangeNoRepeatAll rng = new UtilityRandom.RangeNoRepeatAll(0, len);
				for(int i = 0, length = rendererGroups.Length; i < length; i++)
				{
					RendererGroup rendererGroup = rendererGroups[i];
					if(rendererGroup.Renderers != null)
					{
						int rLength = rendererGroup.Renderers.Length;
						if(0 < rLength)
						{
							Material material = materialSelection[rng.NextValue];
							for(int j = 0;j < rLength; j++)
							{
								// sharedMaterials hands back a copy of the array, so the slot is
								// changed in the copy and then written back; a MaterialIndex
								// beyond the renderer's slot count throws.
								Material[] materials = rendererGroup.Renderers[j].sharedMaterials;
								materials[rendererGroup.MaterialIndex] = material;
								rendererGroup.Renderers[j].sharedMaterials = materials;
							}
						}
					}
				}
			}
		}

		public virtual void SelectMaterialForAllGroups(int materialIndex)
		{
			if(materialSelection != null && rendererGroups != null)
			{
				int len = materialSelection.Length;
				if(len == 0)
					return;

				// With three materials, 5 clamps to 2 and -1 clamps to 0; the empty-selection
				// return above keeps this from indexing an empty array.
				materialIndex = Mathf.Clamp(materialIndex, 0, len - 1);

				for(int i = 0, length = rendererGroups.Length; i < length; i++)
				{
					RendererGroup rendererGroup = rendererGroups[i];
					if(rendererGroup.Renderers != null)
					{
						int rLength = rendererGroup.Renderers.Length;
						if(0 < rLength)
						{
							Material material = materialSelection[materialIndex];
							for(int j = 0;j < rLength; j++)
							{
								Material[] materials = rendererGroup.Renderers[j].sharedMaterials;
								materials[rendererGroup.MaterialIndex] = material;
								rendererGroup.Renderers[j].sharedMaterials = materials;
							}
						}
					}
				}
			}
		}

		[Serializable]
		public class RendererGroup
		{
			public string Name;
			/// <summary>
			/// Slot in each renderer's sharedMaterials that the chosen material replaces; the same
			/// slot is used for every renderer in the group.
			/// </summary>
			public int MaterialIndex;
			public Renderer[] Renderers;
		}
	}
}

/*
 * Inspector-created asset describing one achievement: the key the manager uses for lookups, the
 * progress ceiling, and per-platform identifiers. Its public name field hides the inherited object
 * name, so code holding an AchievementsData reads this typed-in value rather than the asset's own
 * name; AchievementManager keys its dictionary and matches the platinum asset on it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Briteto.ContentLibrary.Compliance
{
	[CreateAssetMenu(fileName = "NewAchievement", menuName = "Briteto/AchievementData", order = 1)]
	public class AchievementsData : ScriptableObject
	{
		[Header("Achieve")]
		[Tooltip("The game name of the achievement, used to progress them")]
		public string name = "";
		[Tooltip("The max number an achievement can be")]
		public int maxProgression = 1;
		[Tooltip("Link up any achievements you want to progress when this achievement finishes")]
		public List<AchievementsData> autoProgressData;

		[Header("Platforms")]
		[Tooltip("If hidden, it does not send progress to the platform")]
		public bool isHidden = false;

		[Header("Platform specific IDs")]
		[Tooltip("Achievement Id for PS4")][LabelOverride("PS4 ID")][FormerlySerializedAs("platformID")]
		public int ps4ID;
		[Tooltip("Achievement Id for XB1")][LabelOverride("XB1 ID")]
		public int xb1ID;
		[Tooltip("Achievement name for steam)")][FormerlySerializedAs("platformName")]
		public string steamName;
	}
}

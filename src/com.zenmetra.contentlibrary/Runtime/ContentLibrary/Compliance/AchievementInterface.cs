using UnityEngine;
using System;
using System.Collections;



namespace Briteto.ContentLibrary.Compliance
{
	public delegate void AchievementEventHandler(object sender);


	public delegate void AchievementUnlockHandler(object sender);



	public interface AchievementInterface
	{
		/// <summary>Call this as you progress towards an achievement,
		/// when the progress value is higher than what is displayed, the total will be updated and saved when Save() is called.
		/// If it equals ProgressMaximum the achievement will be automatically unlocked.
		/// The setter only increases.</summary>
		int Progress
		{
			set;
			get;
		}



		/// <summary>Initialisation function, called after the platform has been initialised.
		/// This should handle setting up the number of achievements.</summary>
		void Initialise();



		/// <summary>Used to get a bool achievement by a string.
		/// This enables the achievements to be stored against a named locale.
		/// It must be cached first.</summary>
		void GetAchievement(string achievementName, AchievementEventHandler achievementRetrievedHandler);



		/// <summary>Unlocks the achievement when the progress is complete.</summary>
		/// <param name="achievementName">The named achievement to unlock</param>
		void UnlockAchievement(string achievementName, AchievementUnlockHandler achievementRetrievedHandler);


		/// <summary>Unlocks the achievement when the progress is complete.</summary>
		/// <param name="achievementIndex">The index of the achievement to unlock</param>
		void UnlockAchievement(int achievementIndex, AchievementUnlockHandler achievementRetrievedHandler);



		/// <summary>Updates achievement progress first, then calls unlock if applicable.
		/// Call this as you progress towards an achievement,
		/// when the progress value is higher than what is displayed, the total will be updated and saved when Save() is called.
		/// If it equals ProgressMaximum the achievement will be automatically unlocked.
		/// The setter only increases.</summary>
		/// <param name="achievementName">The named achievement to unlock</param>
		/// <param name="achievementCompletionPercentage">The current percentage of the full achievement, 0-100</param>
		void UpdateAchievementProgress(string achievementName, int achievementCompletionPercentage);


		/// <summary>Updates achievement progress first, then calls unlock if applicable. 
		/// Call this as you progress towards an achievement,
		/// when the progress value is higher than what is displayed, the total will be updated and saved when Save() is called.
		/// If it equals ProgressMaximum the achievement will be automatically unlocked.
		/// The setter only increases.</summary>
		/// <param name="achievementIndex">The index of the achievement to unlock</param>
		/// <param name="achievementCompletionPercentage">The current percentage of the full achievement, 0-100</param>
		void UpdateAchievementProgress(int achievementIndex, int achievementCompletionPercentage);



		/// <summary>Updates the achievement system every frame.
		/// This also updates the main script.</summary>
		void UpdateScript();



		/// <summary>Set stat with value</summary>
		void SetStat(int statIndex, int statValue, bool isMax);


		
		/// <summary>Platinum trophies on PS4 must be granted via code.
		/// This allows us to query whether to do this.</summary>
		bool ShouldTriggerPlatinumAchievementManually
		{
			get;
		}


		IEnumerator GetNumberOfCompletedAchievements(Action<int> callback);
	}
}

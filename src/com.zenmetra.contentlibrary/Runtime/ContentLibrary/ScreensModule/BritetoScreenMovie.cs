using System.Collections;
using System.Collections.Generic;
using Rewired;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Briteto.ContentLibrary.Compliance;



namespace Briteto.ContentLibrary.ScreensModule
{
	public interface IBritetoScreenMovie<T> where T : ScreenProgressor
	{
		void Log(string newLine);



		void Disable();


		void Enable();



		void OnEnableComplete();



		void BeginPlayingMovies();



		/// <summary>Disable the movies, stopping all playback, and clean the player.</summary>
		IEnumerator DisableMoviesRoutine();


		/// <summary>Plays all MediaPlayers in the movie, according to whether to assets are refreshed</summary>
		/// <param name="skipIndex">Index of movie to skip.</param>
		/// <returns>Coroutine.</returns>
		IEnumerator PlayMoviesRoutine(int skipIndex = 0);


		/// <summary>Waits until the current movie has finished, to continue playing the next.</summary>
		/// <returns>Coroutine.</returns>
		IEnumerator WaitForCurrentMovie();



		IEnumerator PlatformPlayMovie();


		void RefreshSkip();


		bool CanEnd();


		void StopPlayer();


		void EndMovies();


		void ForceEnd();
	}
}

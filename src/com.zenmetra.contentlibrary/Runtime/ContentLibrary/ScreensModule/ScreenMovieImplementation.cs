/*
 * Plays a list of movies on the movie screen. OnEnableComplete starts PlayMoviesRoutine, which
 * marks every movie with a player and a path as playable. It then opens each in turn, waits until
 * the movie finishes or an allowed skip comes, and stops it. ScreenUpdate records the UI submit
 * press during a movie. After the last movie, or on ForceEnd, EndMovies runs once: it starts
 * stopping and closing every player and disables the screen.
 */
using System.Collections;
using Briteto.ContentLibrary.InputModule;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace Briteto.ContentLibrary.ScreensModule
{
	/// <summary>One movie of the movie screen: the player that shows it and the file it plays (under StreamingAssets).</summary>
	[System.Serializable]
	public class BritetoScreenMovieDataHolder
	{
		public MediaPlayer Player;
		public string MoviePath;
		/// <summary>
		/// When false, the submit action cannot cut this movie short.
		/// </summary>
		public bool CanSkip = true;
	}

	/// <summary>
	/// The movie screen: once enabled it plays its movies one after the other, each skippable with the UI submit action
	/// where allowed, then disables itself (BritetoGameManager begins the title screen as it does).
	/// </summary>
	public class ScreenMovieImplementation : ScreenProgressor, IBritetoScreenMovie<ScreenMovieImplementation>
	{
		[Header("Movies")]
		[SerializeField]
		private BritetoScreenMovieDataHolder[] movies = new BritetoScreenMovieDataHolder[0];

		[SerializeField]
		private bool isLogging;

		private BritetoPlayHolder[] playHolders = new BritetoPlayHolder[0];
		/// <summary>
		/// -1 while no movie plays, and CurrentMovie is then null.
		/// </summary>
		private int currentMovieIndex = -1;
		private bool isSkipPressed;
		private Coroutine playMoviesCoroutine;

		private BritetoScreenMovieDataHolder CurrentMovie
		{
			// Reads through playHolders, not movies, so it stays null until PlayMoviesRoutine has
			// filled them.
			get { return currentMovieIndex >= 0 && currentMovieIndex < playHolders.Length ? playHolders[currentMovieIndex].data : null; }
		}

		public void Log(string newLine)
		{
			if (isLogging)
			{
				Debug.Log("[ScreenMovie] " + newLine);
			}
		}

		public void Enable()
		{
			Enable(false);
		}

		public void Disable()
		{
			Disable(false);
		}

		public override void OnEnableComplete()
		{
			base.OnEnableComplete();
			BeginPlayingMovies();
		}

		public override void ScreenUpdate()
		{
			base.ScreenUpdate();

			int playerIndex;
			// The current UI input controller decides which players may skip.
			if (CurrentMovie != null && BritetoInputManager.Instance != null && BritetoInputManager.Instance.ActionPressed(CLInputActions.UISubmit, out playerIndex, false))
			{
				isSkipPressed = true;
			}
		}

		public void BeginPlayingMovies()
		{
			// Clears isEnding so that EndMovies can run again after a restart.
			isEnding = false;
			if (playMoviesCoroutine != null)
			{
				// A running sequence is stopped first so two never drive the players at once.
				StopCoroutine(playMoviesCoroutine);
			}

			playMoviesCoroutine = StartCoroutine(PlayMoviesRoutine());
		}

		public IEnumerator DisableMoviesRoutine()
		{
			for (int i = 0; i < movies.Length; i++)
			{
				if (movies[i] != null && movies[i].Player != null)
				{
					movies[i].Player.Stop();
					movies[i].Player.CloseVideo();
					// One player is closed per frame.
					yield return null;
				}
			}

			currentMovieIndex = -1;
		}

		/// <summary>Plays the movies that have a player and a file, from skipIndex on.</summary>
		public IEnumerator PlayMoviesRoutine(int skipIndex = 0)
		{
			playHolders = new BritetoPlayHolder[movies.Length];
			for (int i = 0; i < movies.Length; i++)
			{
				playHolders[i].data = movies[i];
				// Movies before skipIndex, null entries, and entries without a player or path are
				// left out; with skipIndex 1 the first movie is skipped.
				playHolders[i].playThis = i >= skipIndex && movies[i] != null && movies[i].Player != null && !string.IsNullOrEmpty(movies[i].MoviePath);
			}

			for (int i = 0; i < playHolders.Length; i++)
			{
				if (playHolders[i].playThis)
				{
					currentMovieIndex = i;
					RefreshSkip();
					yield return StartCoroutine(PlatformPlayMovie());
					yield return StartCoroutine(WaitForCurrentMovie());
					// Runs whether the movie finished or was skipped.
					StopPlayer();
				}
			}

			// Cleared before EndMovies so that a later ForceEnd does not stop a finished
			// coroutine.
			playMoviesCoroutine = null;
			EndMovies();
		}

		public IEnumerator WaitForCurrentMovie()
		{
			BritetoScreenMovieDataHolder movie = CurrentMovie;
			// A press counts only in the frame it is made, because the flag is cleared on each
			// pass that does not end the movie.
			while (movie != null && !movie.Player.Control.IsFinished() && !(isSkipPressed && CanEnd()))
			{
				isSkipPressed = false;
				yield return null;
			}
		}

		public IEnumerator PlatformPlayMovie()
		{
			BritetoScreenMovieDataHolder movie = CurrentMovie;
			Log("Playing " + movie.MoviePath);
			// The path is relative to StreamingAssets, and the final true starts playback once the
			// file is open.
			movie.Player.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, movie.MoviePath, true);
			yield return null;
		}

		public void RefreshSkip()
		{
			isSkipPressed = false;
		}

		public bool CanEnd()
		{
			// The screen's canSkip and the movie's own CanSkip must both allow it.
			return canSkip && CurrentMovie != null && CurrentMovie.CanSkip;
		}

		public void StopPlayer()
		{
			if (CurrentMovie != null)
			{
				CurrentMovie.Player.Stop();
			}
		}

		public void EndMovies()
		{
			// isEnding makes a second call, such as ForceEnd after the last movie, do nothing.
			if (!isEnding)
			{
				isEnding = true;
				Log("Movies ended");
				StartCoroutine(DisableMoviesRoutine());
				Disable();
			}
		}

		public void ForceEnd()
		{
			if (playMoviesCoroutine != null)
			{
				StopCoroutine(playMoviesCoroutine);
				playMoviesCoroutine = null;
			}

			// The current movie is stopped at once, before EndMovies closes every player.
			StopPlayer();
			EndMovies();
		}
	}
}

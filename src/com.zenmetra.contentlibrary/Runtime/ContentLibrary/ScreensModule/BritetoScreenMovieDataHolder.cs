/*
 * Defines whether a state machine trigger fires on enter or on exit, and a struct pairing movie
 * data with a flag to play it.
 */
using UnityEngine;
using Rewired;
using Briteto.ContentLibrary.Compliance;
using RenderHeads.Media.AVProVideo;



namespace Briteto.ContentLibrary.ScreensModule
{
	[System.Serializable]
	public enum StateMachineTriggerType
	{
		OnEnter,
		OnExit,
	};



	public struct BritetoPlayHolder
	{
		public BritetoScreenMovieDataHolder data;

		public bool playThis;
	}
}

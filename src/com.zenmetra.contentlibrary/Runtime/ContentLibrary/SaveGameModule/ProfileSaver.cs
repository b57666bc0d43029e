using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Briteto;
using Briteto.ContentLibrary.Compliance;
using Briteto.VELNETIX;



namespace Briteto.ContentLibrary.SaveGameModule
{
	public delegate void SynchGameDataEvent(bool wasUpdated);


	public delegate void SaverDeletedHandler<T>(object sender);


	public delegate void LoadCompleteHandler(bool wasSuccessful);


	public delegate void SaveCompleteHandler(bool isOutOfMemory);


	public delegate void SaveUtilityHandler<T>(object sender, T newProfile);



	public interface BritetoSaver<T> where T : BritetoProfile
	{
		/// <summary>Called on game's initial load, should be coordinated.
		/// This should be called AFTER the Platform manager, and consequently Platform achievements,
		/// have been Initialised, and the correct user is selected.</summary>
		void Initialise(string newPrefix, bool newUseEncryption);



		void UpdateScript();



		string GetFilePath(int profileIndex);
		


		/// <summary>Save a profile, saving to the local machine or the cloud as the platform requires it.</summary>
		/// <param name="profileIndex">Index of profile to save to.</param>
		/// <param name="saveObject">Object to save via serialisation.</param>
		/// <param name="onSaveEvent">Event to be called following save.</param>
		void Save(int profileIndex, BritetoProfile saveObject, SaveCompleteHandler onSaveEvent);
		


		System.Collections.IEnumerator Load(int profileIndex, SaveUtilityHandler<T> onLoadEvent);



		void Delete(string filePath, SaverDeletedHandler<T> onDeleteEvent);


		bool DoesSaveExist(int profileIndex);


		void Upload(string serializedData);


		void Synch(SynchGameDataEvent onSynchedGameData);
	}
}

/*
 * Plays pooled one-shot sounds, timed sound sequences, a crossfaded music track and layered music
 * loops through a single persistent manager, and drives mixer volumes. Awake builds the source
 * parent and two music sources, then Initialise or InitialiseAsync must fill the pool before
 * anything can play. Each playback takes an AudioSource from the pool and configures it through
 * ApplyCueToAudioSource; it then hands the source back through ReleaseSound, either from a waiting
 * coroutine or from an explicit stop. Shared state includes per-group play counts, a reference
 * count for clips that are not preloaded, the pair of music sources and the list of active layered
 * cues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using Briteto;

namespace Briteto.ContentLibrary.Audio
{
    /// <summary>
    /// Only the instance that Singleton reports as current builds its sources; any other copy
    /// returns from Awake without building them.
    /// </summary>
    public class BritetoAudioManager : Singleton<BritetoAudioManager>
    {
        /// <summary>
        /// Fallback key used when a requested mixer group name is not registered, so a group with
        /// this lowercase name must have been loaded for the fallback to work.
        /// </summary>
        private const string AudioMixerGroupDefault = "master";

        /// <summary>
        /// Maps each group type to its live play counter, which PlayAudioCue uses to enforce the
        /// type's maxInstances.
        /// </summary>
        [SerializeField]
        private Dictionary<AudioGroup, AudioGroupInstance> audioGroups = new Dictionary<AudioGroup, AudioGroupInstance>();

        /// <summary>
        /// Keep references count to the loaded audio clips.
        /// Use instance ID as the key in the dictionary.
        /// </summary>
        private Dictionary<int, int> audioClipRef = new Dictionary<int, int>();

        /// <summary>
        /// Mutable counter shared by every cue of one group type; PlayAudioCue increments it and
        /// ReleaseHandleFromGroup decrements it.
        /// </summary>
        public class AudioGroupInstance
        {
            public int currentPlaying;
        }

        /// <summary>
        /// Holds the idle AudioSources; Get hands one out and Put returns it, with
        /// GetAudioSourceCallback and PutAudioSourceCallback passed in as the pool's get and put
        /// callbacks.
        /// </summary>
        protected PoolQueue<AudioSource> audioSourcePool;
        /// <summary>
        /// Cues registered by ValidateAudioCue, keyed by cue name; music playback looks cues up
        /// here by name.
        /// </summary>
        private Dictionary<string, AudioCue> audioCues;

        /// <summary>
        /// Mixer of the first group from the most recent LoadAudioMixer call; every volume and
        /// snapshot method does nothing while it is null.
        /// </summary>
        protected AudioMixer audioMixer;
        /// <summary>
        /// Mixer groups keyed by lowercased name so that lookups ignore case.
        /// </summary>
        private Dictionary<string, AudioMixerGroup> audioMixerGroups;

        private Transform audioSourceParent;

        /// <summary>
        /// The incoming or current music source; each new track swaps A and B, so B always holds
        /// the track being faded out.
        /// </summary>
        private AudioSource musicSourceA;
        private AudioSource musicSourceB;
        /// <summary>
        /// When enabled, MapPercentageToDB passes the linear volume through the curve below before
        /// converting it to decibels.
        /// </summary>
        [SerializeField] private bool useLinearToDBvolumeIncreaseCurve = false;
        [SerializeField] private AnimationCurve linearToDBvolumeIncreaseCurve;

        /// <summary>
        /// Layered cues that are playing or paused, kept so they can be stopped or paused by layer.
        /// </summary>
        private List<LayeredMusicCue> layeredMusicList = new List<LayeredMusicCue>();

        /// <summary>
        /// Volume that LerpMusic raises musicSourceA toward; it is set from the cue's maxVolume
        /// when a track starts.
        /// </summary>
        private float musicTargetVolume = 1f;
        private AudioCue currentMusic;
        /// <summary>
        /// Track played by StopMusic when returning to default, and queued after every PlayMusicCue
        /// track ends.
        /// </summary>
        public AudioCue defaultMusic;
        /// <summary>
        /// While true, PlayMusicCue ignores requests and PlayMusicWhenTrackDone keeps waiting.
        /// </summary>
        private bool musicPaused = false;
        /// <summary>
        /// Coroutine that waits for the current track to end; it is stopped before a new one is
        /// started, so at most one is tracked at a time.
        /// </summary>
        private Coroutine nextSongTrigger;

        /// <summary>
        /// Only CreateAudioPoolAsync raises this counter, so IsBusy reports true while an
        /// asynchronous pool build is in progress.
        /// </summary>
        private int loadingReference = 0;

        public bool IsBusy
        {
            get
            {
                return 0 < this.loadingReference;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // A duplicate manager stops here without building anything.
            if (BritetoAudioManager.Instance != this)
            {
                return;
            }

            DontDestroy();

            // Pooled sources are re-parented under this object when they are returned, keeping
            // them grouped beneath the manager.
            GameObject obj = new GameObject("AudioSources");
            audioSourceParent = obj.transform;
            audioSourceParent.transform.parent = this.transform;

            GameObject musicGameObject = new GameObject("MusicSource");
            musicGameObject.transform.SetParent(audioSourceParent, false);

            // Both music sources sit on one GameObject, so a crossfade is two AudioSources on the
            // same position changing volume in opposite directions.
            musicSourceA = musicGameObject.AddComponent<AudioSource>();
            musicSourceB = musicGameObject.AddComponent<AudioSource>();

            audioMixerGroups = new Dictionary<string, AudioMixerGroup>();
            audioCues = new Dictionary<string, AudioCue>();
        }

        protected override void OnDestroy()
        {
            // Stops the music, sequence and release coroutines so none of them runs against a
            // destroyed manager.
            this.StopAllCoroutines();
            base.OnDestroy();
        }

        /// <summary>
        /// Builds every pooled source in the same frame, then loads each named mixer; a null mixer
        /// list is treated as empty.
        /// </summary>
        public virtual void Initialise(int maxAudioSources, params string[] initialMixers)
        {
            // The pool is replaced outright, so any sources held by an earlier pool are no longer
            // tracked.
            audioSourcePool = new PoolQueue<AudioSource>(maxAudioSources, GetAudioSourceCallback, PutAudioSourceCallback, false);

            for (int i = 0; i < maxAudioSources; i++)
            {
                // Each source GameObject carries a BritetoAudioSource, which PlayAudioCue uses to
                // attach the sound to a transform.
                AudioSource source = new GameObject("AudioSource", new System.Type[]
                {
                    typeof(BritetoAudioSource)
                }).AddComponent<AudioSource>();

                audioSourcePool.Put(source);
            }

            int length = initialMixers == null ? 0 : initialMixers.Length;
            for (int i = 0; i < length; i++)
            {
                LoadAudioMixer(initialMixers[i]);
            }
        }

        /// <summary>
        /// Returns the coroutine so callers can yield on it; mixers load only after the whole pool
        /// exists.
        /// </summary>
        public Coroutine InitialiseAsync(int maxAudioSources, params string[] initialMixers)
        {
            return this.StartCoroutine(this.InitialiseAsyncInternal(maxAudioSources, initialMixers));
        }

        protected virtual IEnumerator InitialiseAsyncInternal(int maxAudioSources, string[] initialMixers)
        {
            yield return this.StartCoroutine(this.CreateAudioPoolAsync(maxAudioSources));
            int length = initialMixers == null ? 0 : initialMixers.Length;
            for (int i = 0; i < length; i++)
            {
                LoadAudioMixer(initialMixers[i]);
            }
        }

        /// <summary>
        /// Create a pool of audio sources asynchronously.
        /// This optimization spreads costly instantiation calls across several frames
        /// </summary>
        protected IEnumerator CreateAudioPoolAsync(int count)
        {
            // Each created source costs one frame, so a count of 20 finishes after 20 frames;
            // IsBusy stays true until then.
            this.loadingReference++;

            audioSourcePool = new PoolQueue<AudioSource>(count, GetAudioSourceCallback, PutAudioSourceCallback, false);

            for (int i = 0; i < count; i++)
            {
                // Make audio component
                AudioSource audioSource = new GameObject("AudioSource", new System.Type[]
                {
                    typeof(BritetoAudioSource),
                    typeof(AudioSource)
                })
                .GetComponent<AudioSource>();
                audioSourcePool.Put(audioSource);

                // Wait for 1 frame
                yield return null;
            }

            // The guard keeps the counter from going below zero if it was already cleared.
            if (0 < this.loadingReference)
            {
                this.loadingReference--;
            }
        }

        /// <summary>
        /// Registers a cue by name as a side effect and reports whether it may be used: null or
        /// badly named cues give false, and a name that is already registered gives true without
        /// replacing the stored cue.
        /// </summary>
        protected bool ValidateAudioCue(AudioCue cue, bool shouldLogMessages = true)
        {
            bool valid = false;
            if (cue == null)
            {
                if (shouldLogMessages)
                {
                    Debug.LogWarning("Failed to add audio cue: Audio cue is null");
                }
                return false;
            }

            // Unity object name; a later lookup by this name returns the first cue registered
            // under it.
            string name = cue.name;
            if (string.IsNullOrEmpty(name) || name == AudioCue.INVALID_CUE_NAME)
            {
                if (shouldLogMessages)
                {
                    Debug.LogWarningFormat(cue, "Failed to add audio cue: Audio cue '{0}' has an invalid cue name ({1})", cue.name, name);
                    return false;
                }
            }
            else if (this.audioCues.ContainsKey(name))
            {
                // duplicated audio cue
                if (shouldLogMessages)
                {
                    // Duplicate names are logged but still treated as valid, so callers go on to
                    // use the stored cue with that name.
                    Debug.LogErrorFormat(cue, "Failed to add audio cue: Warning duplicate audio cue name {0} ({1})", cue.name, name);
                }
                valid = true;
            }
            else
            {
                this.audioCues.Add(name, cue);
                valid = true;
            }

            return valid;
        }

        /// <summary>
        /// The name is lowercased before it goes into the Resources path, so the folder under
        /// Game/Audio/Mixers must use the lowercase name.
        /// </summary>
        public virtual void LoadAudioMixer(string name)
        {
            name = name.ToLower();
            AudioMixerGroup[] mixerGroup = Resources.LoadAll<AudioMixerGroup>($"Game/Audio/Mixers/{name}");
            if (mixerGroup == null || mixerGroup.Length == 0)
            {
                return;
            }

            // Loading a second mixer replaces audioMixer while keeping the earlier groups, and any
            // group with a matching lowercase name overwrites the older entry.
            audioMixer = mixerGroup[0].audioMixer;
            for (int i = 0; i < mixerGroup.Length; i++)
            {
                AudioMixerGroup amg = mixerGroup[i];
                audioMixerGroups[amg.name.ToLower()] = amg;
            }
        }

        /// <summary>
        /// Same registration as the string overload, for groups the caller already holds; null or
        /// empty input changes nothing.
        /// </summary>
        public void LoadAudioMixer(AudioMixerGroup[] audioMixers)
        {
            if (audioMixers == null || audioMixers.Length == 0)
            {
                return;
            }

            audioMixer = audioMixers[0].audioMixer;
            for (int i = 0; i < audioMixers.Length; i++)
            {
                AudioMixerGroup amg = audioMixers[i];
                audioMixerGroups[amg.name.ToLower()] = amg;
            }
        }

        /// <summary>
        /// Fades the mixer to the named snapshot over the given number of seconds.
        /// </summary>
        public void TransitionToSnapShot(string snapShot, float time)
        {
            if (audioMixer == null)
            {
                return;
            }
            audioMixer.FindSnapshot(snapShot).TransitionTo(time);
        }

        /// <summary>
        /// Volume is linear from 0 to 1; the change is eased in over one second.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            if (audioMixer == null)
            {
                return;
            }

            StartCoroutine(LerpMixerFloat("MusicVolume", volume, 1f));
        }

        public void SetSFXVolume(float volume)
        {
            if (audioMixer == null)
            {
                return;
            }
            StartCoroutine(LerpMixerFloat("SFXVolume", volume, 1f));
        }

        public void SetVolume(string propertyName, float volume)
        {
            if (audioMixer == null)
            {
                return;
            }

            StartCoroutine(LerpMixerFloat(propertyName, volume, 1f));
        }

        /// <summary>
        /// Reads the current decibel value, converts it to the linear scale, and then sets the
        /// parameter once per frame along the way to the target.
        /// </summary>
        private IEnumerator LerpMixerFloat(string propertyName, float newTarget, float time)
        {
            float timer = 0f;
            float volume = 0f;
            audioMixer.GetFloat(propertyName, out volume);
            // Maps -80..0 dB onto 0..1; for example, -40 dB becomes (−40+80)/80 = 0.5.
            volume = (volume + 80f) / 80f; // Convert out of dB

            if (time == 0f)
            {
                float mappedVolume = MapPercentageToDB(newTarget);
                audioMixer.SetFloat(propertyName, mappedVolume);
                yield return null;
            }

            while (timer <= 1f)
            {
                timer += Time.deltaTime / time;
                // Mathf.Lerp clamps its t to 1, so the last pass, where the timer passes 1, writes
                // exactly the target value.
                float mappedVolume = MapPercentageToDB(Mathf.Lerp(volume, newTarget, timer));
                audioMixer.SetFloat(propertyName, mappedVolume);
                yield return null;
            }
        }

        /// <summary>
        /// Linear 1 gives 0 dB and 0 gives -80 dB; for example, 0.5 gives -80 + 40 = -40 dB.
        /// </summary>
        private float MapPercentageToDB(float linear)
        {
            // 80 to 0 (DB)
            // 1 to 0 (linear)
            float outputVolume = -80f + linear * 80f;

            // The curve reshapes the input before the same linear mapping; when it is off, the
            // straight mapping above is used.
            if (useLinearToDBvolumeIncreaseCurve)
            {
                linear = linearToDBvolumeIncreaseCurve.Evaluate(linear);
                outputVolume = -80f + linear * 80f;
            }
            return outputVolume;
        }

        public float GetMusicVolume()
        {
            return this.GetVolume("MusicVolume");
        }

        public float GetSFXVolume()
        {
            return this.GetVolume("SFXVolume");
        }

        /// <summary>
        /// Returns 1 when no mixer is loaded; otherwise converts decibels back to 0..1, for example
        /// -20 dB gives 1 - 0.25 = 0.75, and values outside -80..0 are clamped.
        /// </summary>
        public float GetVolume(string propertyName)
        {
            if (audioMixer == null)
            {
                return 1f;
            }

            float volume = 1f;
            audioMixer.GetFloat(propertyName, out volume);
            volume = Mathf.Clamp(1f - (volume / -80f), 0f, 1f);
            return volume;
        }

        /// <summary>
        /// Returns null when the pool has nothing to hand out, and every playback path checks for
        /// that.
        /// </summary>
        public AudioSource GetAudioSource()
        {
            AudioSource reference = audioSourcePool.Get();
            if (reference == null)
            {
                return null;
            }

            return reference;
        }

        /// <summary>
        /// Does nothing when no mixer is loaded; unknown names are logged and routed to the master
        /// group.
        /// </summary>
        public void SetAudioMixerGroup(AudioSource audioSource, string audioMixerGroup = "master")
        {
            if (audioMixer != null)
            {
                audioMixerGroup = audioMixerGroup.ToLower();
                if (audioMixerGroups.ContainsKey(audioMixerGroup))
                {
                    audioSource.outputAudioMixerGroup = audioMixerGroups[audioMixerGroup];
                }
                else
                {
                    Debug.Log(string.Format("Mixer group '{0}' does not exist. Defaulting to 'master'.", audioMixerGroup));
                    audioSource.outputAudioMixerGroup = audioMixerGroups[AudioMixerGroupDefault];
                }
            }
        }

        /// <summary>
        /// The event is tested as both a sequence and a cue, so an event of neither type plays
        /// nothing.
        /// </summary>
        public void PlayAudioEvent(AudioEvent impactSound, Vector3 position)
        {
            AudioSequence A = impactSound as AudioSequence;
            AudioCue B = impactSound as AudioCue;

            if (A)
            {
                PlayAudioSequence(A, position);
            }

            if (B)
            {
                PlayAudioCue(B, position);
            }
        }

        public void PlayAudioEvent(AudioEvent impactSound)
        {
            PlayAudioEvent(impactSound, Vector3.zero);
        }

        /// <summary>
        /// Static, so it can configure sources that do not come from the pool. It returns false
        /// before touching the source when the source, cue or clip list is missing, and copies the
        /// cue's 3D, priority and mixer settings onto the source.
        /// </summary>
        public static bool ApplyCueToAudioSource(AudioSource source, AudioCue cue, bool ignoreVol = false, bool loop = false, bool random = true)
        {
            if (!source)
            {
                return false;
            }

            if (!cue)
            {
                return false;
            }

            if (cue.NumClips < 1)
            {
                return false;
            }

            // Volume is chosen before the clip, so a later false return can still leave the
            // source's volume changed.
            if (!ignoreVol)
            {
                source.volume = UnityEngine.Random.Range(cue.minVolume, cue.maxVolume);
            }

            // Random selection avoids repeating the previous clip; otherwise the cue steps through
            // its clips in order.
            AudioClip clip;
            if (random)
                clip = cue.GetRandomClipNonRepeating();
            else
                clip = cue.GetNextClip();

            if (clip == null)
            {
                return false;
            }

            // Pitch and volume are drawn independently between the cue's min and max, so repeated
            // plays vary.
            source.pitch = UnityEngine.Random.Range(cue.minPitch, cue.maxPitch);
            source.clip = clip;
            source.outputAudioMixerGroup = cue.mixerGroup;
            source.spatialBlend = cue.spatialBlend;
            source.minDistance = cue.minDistance;
            source.maxDistance = cue.maxDistance;
            source.rolloffMode = cue.rolloffMode;
            source.loop = loop;
            source.priority = cue.priority;
            source.reverbZoneMix = cue.reverbZoneMix;
            source.dopplerLevel = cue.doppler;
            source.spread = cue.spread;

            if (clip != null)
            {
                // Clips that are not preloaded are counted per instance ID and loaded on demand;
                // UnloadAudioSourceClip counts them back down. For example, two sources using one
                // clip give a count of 2, and its data is unloaded only when the second is
                // released.
                if (!clip.preloadAudioData && BritetoAudioManager.Instance != null)
                {
                    // Keep reference if the clip is not preloaded
                    int clipRef = clip.GetInstanceID();
                    Dictionary<int, int> dict = BritetoAudioManager.Instance.audioClipRef;

                    int count;
                    // The count lives on the instance, so this static path counts clips only while
                    // an instance exists.
                    if (dict.TryGetValue(clipRef, out count))
                        count += 1;
                    else
                        count = 1;

                    dict[clipRef] = count;

                    // Starts loading the clip data; WaitForLoadedClip later waits for that load to
                    // finish.
                    source.clip.LoadAudioData();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the auto-release coroutine, so with autoRelease false the result is null even
        /// when the sound plays.
        /// </summary>
        public Coroutine PlayAudioCue(AudioCue cue, bool autoRelease = true)
        {
            var ret = PlayAudioCue(cue, Vector3.zero, null, autoRelease);
            if (ret != null)
            {
                return ret.coroutine;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Play one-shot audio where returned value is a coroutine
        /// </summary>
        /// <param name="autoRelease">Auto release soundeffects after playback has ended</param>
        public Coroutine PlayAudioCue(AudioCue cue, Vector3 soundPosition, bool autoRelease = true)
        {
            // Plays at a world position; the result is null when the sound was culled, limited, or
            // not auto-released.
            var ret = PlayAudioCue(cue, soundPosition, null, autoRelease);
            if (ret != null)
            {
                return ret.coroutine;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Attach one-shot AudioSource to a transform
        /// </summary>
        public AudioSource PlayAudioCue(AudioCue cue, Transform attachedTransform, bool autoRelease = true)
        {
            // The sound follows the given transform through BritetoAudioSource instead of using a
            // fixed position.
            var ret = PlayAudioCue(cue, Vector3.zero, attachedTransform, autoRelease);
            if (ret != null)
            {
                return ret.source;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the full handle, which StopAudioCue needs to stop the sound early; these
        /// overloads never loop.
        /// </summary>
        public PlayAudioHandle PlayAudioCueWithHandle(AudioCue cue, Vector3 position, bool autoRelease = true, bool random = true)
        {
            return PlayAudioCue(cue, position, null, autoRelease, false, random);
        }

        public PlayAudioHandle PlayAudioCueWithHandle(AudioCue cue, Transform attachedTransform, bool autoRelease = true, bool random = true)
        {
            return PlayAudioCue(cue, Vector3.zero, attachedTransform, autoRelease, false, random);
        }

        /// <summary>
        /// Central play path: distance culling, group limits, taking a source, configuring it,
        /// positioning it and starting it, in that order; every failure returns null.
        /// </summary>
        public PlayAudioHandle PlayAudioCue(AudioCue cue, Vector3 position, Transform attachedTransform, bool autoRelease = true, bool loop = false, bool random = true)
        {
            if (cue == null)
            {
                return null; // null cue
            }

            // check if cue should be audible based on distance from listener
            if (attachedTransform == null && cue.spatialBlend >= 1.0f)
            {
                Camera camera = Camera.main;
                if (null != camera)
                {
                    Transform cameraTransform = camera.transform;
                    if (cameraTransform)
                    {
                        // Squared distances avoid a square root; with maxDistance 50 the limit is
                        // 2500, so a camera 60 units away (3600) culls the sound. Attached or not
                        // fully 3D sounds skip this check, as they do when there is no main
                        // camera.
                        float distance = (cameraTransform.position - position).sqrMagnitude;

                        // max sound distance
                        if (distance > Mathf.Pow(cue.maxDistance, 2f))
                        {
                            return null;
                        }
                    }
                }
            }

            // check if cue has group type
            if (cue.groupType)
            {
                // does the group already exist
                AudioGroupInstance group;
                // The first cue of a group type creates its counter; later cues are refused once
                // the counter reaches maxInstances.
                if (this.audioGroups.TryGetValue(cue.groupType, out group))
                {
                    // check max instances
                    if (group.currentPlaying >= cue.groupType.maxInstances)
                    {
                        return null; // exists, fail
                    }
                }
                else
                {
                    // add group to dictionary
                    group = new AudioGroupInstance();
                    this.audioGroups.Add(cue.groupType, group);
                }

                // The slot is reserved before a source is taken, so the failure paths below must
                // give it back.
                group.currentPlaying++;
            }

            AudioSource audioSource = GetAudioSource();
            if (audioSource == null)
            {
                // A temporary handle carrying only the cue is enough for ReleaseHandleFromGroup to
                // find the group and free the reserved slot.
                this.ReleaseHandleFromGroup(new PlayAudioHandle { cue = cue });
                return null;
            }

            // On a failed configuration the source goes straight back to the pool and the group
            // slot is freed.
            if (!ApplyCueToAudioSource(audioSource, cue, false, loop, random))
            {
                ReleaseSound(audioSource);
                this.ReleaseHandleFromGroup(new PlayAudioHandle { cue = cue });
                return null;
            }

            // An attached sound follows its transform; otherwise the source is placed once at the
            // given position.
            if (attachedTransform != null)
            {
                audioSource.GetComponent<BritetoAudioSource>().SetAttachedTransform(attachedTransform);
            }
            else
            {
                audioSource.transform.position = position;
            }

            audioSource.Play();

            return StartAudioCue(audioSource, cue, autoRelease);
        }

        /// <summary>
        /// Wraps the source and cue in a handle and, when autoRelease is set, starts the coroutine
        /// that returns the source once playback ends.
        /// </summary>
        private PlayAudioHandle StartAudioCue(AudioSource source, AudioCue cue, bool autoRelease = true)
        {
            PlayAudioHandle handle = new PlayAudioHandle();
            handle.source = source;
            handle.cue = cue;
            if (autoRelease)
            {
                handle.coroutine = this.StartCoroutine(AutoReleaseCoroutine(handle));
            }

            return handle;
        }

        /// <summary>
        /// Stops the auto-release coroutine first so it cannot release the same source a second
        /// time.
        /// </summary>
        public void StopAudioCue(PlayAudioHandle handle)
        {
            if (handle.coroutine != null)
            {
                StopCoroutine(handle.coroutine);
                handle.coroutine = null;
            }

            if (handle.source != null)
            {
                // The clip count is lowered while source.clip is still set, because
                // UnloadAudioSourceClip reads the clip from the source.
                UnloadAudioSourceClip(handle.source);
                handle.source.Stop();
                // Clearing the clip after the explicit unload keeps a later unload of this source
                // from counting the clip down again.
                handle.source.clip = null;
                ReleaseSound(handle.source);
                handle.source = null;
                this.ReleaseHandleFromGroup(handle);
            }
        }

        /// <summary>
        /// Lowers the reference count of a clip that is not preloaded and unloads its data when the
        /// count reaches zero; a clip with no entry is unloaded at once.
        /// </summary>
        private void UnloadAudioSourceClip(AudioSource source)
        {
            AudioClip clip = source.clip;
            if (clip != null && !clip.preloadAudioData)
            {
                // Keep reference if the clip is not preloaded
                int clipRef = clip.GetInstanceID();
                int count;
                if (this.audioClipRef.TryGetValue(clipRef, out count))
                {
                    // The count never goes below zero; for example, 1 becomes 0, which unloads the
                    // clip and removes its entry.
                    count = Mathf.Max(0, count -= 1);
                }
                else
                {
                    count = 0;
                }

                if (count == 0)
                {
                    // Unload clip
                    clip.UnloadAudioData();
                    this.audioClipRef.Remove(clipRef);
                }
                else
                {
                    this.audioClipRef[clipRef] = count;
                }
            }
        }

        /// <summary>
        /// Plays a chain of cues from one position; a null sequence, an empty one, or any null cue
        /// in it cancels the whole sequence.
        /// </summary>
        public void PlayAudioSequence(AudioSequence sequence, Vector3 soundPosition)
        {
            if (!sequence)
            {
                return;
            }

            if (sequence.sequence.Length == 0)
            {
                return;
            }

            foreach (SequenceCue m in sequence.sequence)
            {
                if (m.cue == null)
                {
                    return;
                }
            }

            //check sound distance based on first sound
            if (sequence.sequence[0].cue.spatialBlend >= 1.0f)
            {
                // Culling uses only the first cue's spatialBlend and maxDistance, with the same
                // squared comparison as PlayAudioCue.
                Camera camera = Camera.main;
                if (camera)
                {
                    Vector3 cameraPosition = camera.transform.position;
                    float distance = (cameraPosition - soundPosition).sqrMagnitude;

                    //max sound distance
                    if (distance > Mathf.Pow(sequence.sequence[0].cue.maxDistance, 2f))
                    {
                        return;
                    }
                }
            }

            // Sequences ignore group limits and do not return a handle, so they can only end on
            // their own.
            AudioSource newAudio = GetAudioSource();

            if (newAudio == null)
            {
                return;
            }

            ApplyCueToAudioSource(newAudio, sequence.sequence[0].cue);
            newAudio.transform.position = soundPosition;

            newAudio.Play();

            // Each step's coroutine starts the next step, so the whole chain advances from this
            // single call.
            StartCoroutine(UpdateSequenceAudio(newAudio, sequence, 0));
        }

        /// <summary>
        /// Update order of operations in audio sequence
        /// </summary>
        /// <param name="audioSource">the source playing the current cue</param>
        /// <param name="seq">the clip sequence</param>
        /// <param name="cueID">index of the cue currently playing</param>
        private IEnumerator UpdateSequenceAudio(AudioSource audioSource, AudioSequence seq, int cueID)
        {
            // When cueID is the last index, the else branch only waits for the source to finish
            // and releases it.
            int nextID = cueID + 1;

            if (nextID < seq.sequence.Length)
            {
                SequenceCue nextCue = seq.sequence[nextID];

                // A cue set to play after the previous one waits until the current source stops;
                // otherwise it starts after its delay and overlaps the current one.
                if (nextCue.playAfterPrevious)
                {
                    // Loading is awaited first, so the isPlaying polling that follows begins only
                    // once the clip's load has settled.
                    yield return StartCoroutine(this.WaitForLoadedClip(audioSource));
                    while (audioSource.isPlaying)
                    {
                        yield return null;
                    }

                    // If the pool is empty, the chain ends here and the remaining cues do not
                    // play.
                    AudioSource nextAudioSource = GetAudioSource();

                    if (nextAudioSource != null)
                    {
                        ApplyCueToAudioSource(nextAudioSource, nextCue.cue);
                        nextAudioSource.transform.position = audioSource.transform.position;

                        nextAudioSource.Play();

                        StartCoroutine(UpdateSequenceAudio(nextAudioSource, seq, nextID));
                    }
                    // The finished source is released after the next one has taken its own source
                    // from the pool.
                    ReleaseSound(audioSource);

                }
                else
                {
                    // For example, a delay of 0.5 starts this cue half a second after the previous
                    // one started, while the previous one keeps playing.
                    if (nextCue.delay > 0)
                    {
                        yield return new WaitForSeconds(nextCue.delay);
                    }

                    AudioSource nextAudioSource = GetAudioSource();

                    if (nextAudioSource != null)
                    {
                        ApplyCueToAudioSource(nextAudioSource, nextCue.cue);
                        nextAudioSource.transform.position = audioSource.transform.position;

                        nextAudioSource.Play();

                        StartCoroutine(UpdateSequenceAudio(nextAudioSource, seq, nextID));
                    }

                    // The current source is still released only after its own playback ends,
                    // separately from the next cue.
                    yield return StartCoroutine(this.WaitForLoadedClip(audioSource));
                    while (audioSource.isPlaying)
                    {
                        yield return null;
                    }

                    ReleaseSound(audioSource);
                }
            }
            else
            {
                yield return StartCoroutine(this.WaitForLoadedClip(audioSource));
                while (audioSource.isPlaying)
                {
                    yield return null;
                }

                ReleaseSound(audioSource);
            }
        }

        /// <summary>
        /// Always throws; music can be played only by passing an AudioCue.
        /// </summary>
        [System.Obsolete]
        public void PlayMusicCue(string cueName, float fadeSpeed)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Crossfades to the cue at fadeSpeed volume units per second; the cue must pass
        /// ValidateAudioCue, and requests are dropped while music is paused.
        /// </summary>
        public void PlayMusicCue(AudioCue cue, float fadeSpeed)
        {
            if (!this.ValidateAudioCue(cue, false))
            {
                return;
            }

            if (!musicPaused)
            {
                // Looks the cue up by name, so an earlier cue registered under the same name is
                // the one that plays.
                currentMusic = audioCues[cue.name];

                // Swapping makes the previous track B, which LerpMusic fades to zero, while A
                // receives the new track.
                AudioSource temp = musicSourceA;
                musicSourceA = musicSourceB;
                musicSourceB = temp;

                // The volume is ignored so the fade controls it, and the track is set to loop.
                ApplyCueToAudioSource(musicSourceA, currentMusic, true, true);
                // The incoming source keeps whatever volume it last had and rises from there to
                // the cue's maxVolume.
                musicTargetVolume = currentMusic.maxVolume;

                musicSourceA.Play();

                if (nextSongTrigger != null)
                {
                    StopCoroutine(nextSongTrigger);
                }

                StopCoroutine("LerpMusic");
                StartCoroutine(LerpMusic(fadeSpeed));
                // The default track is queued to follow; because the track loops, it ends only
                // when something else stops it or QueueMusic clears the loop.
                nextSongTrigger = StartCoroutine(PlayMusicWhenTrackDone(defaultMusic));
            }
        }

        /// <summary>
        /// Same as the two-argument overload, except that the incoming track starts from the given
        /// volume before fading toward its target.
        /// </summary>
        public void PlayMusicCue(AudioCue cue, float fadeSpeed, float musicStartFadeVolume)
        {
            if (!this.ValidateAudioCue(cue, false))
            {
                return;
            }

            if (!musicPaused)
            {
                currentMusic = this.audioCues[cue.name];

                AudioSource temp = musicSourceA;
                musicSourceA = musicSourceB;
                musicSourceB = temp;

                ApplyCueToAudioSource(musicSourceA, currentMusic, true, true);
                musicTargetVolume = currentMusic.maxVolume;

                if (nextSongTrigger != null)
                {
                    StopCoroutine(nextSongTrigger);
                }

                musicSourceA.volume = musicStartFadeVolume;
                musicSourceA.Play();

                StopCoroutine("LerpMusic");
                StartCoroutine(LerpMusic(fadeSpeed));
                nextSongTrigger = StartCoroutine(PlayMusicWhenTrackDone(defaultMusic));
            }
        }

        /// <summary>
        /// Stop the music
        /// </summary>
        /// <param name="fadeSpeed">Fade speed</param>
        /// <param name="returnToDefault">Should playback return to default?</param>
        public void StopMusic(float fadeSpeed, bool returnToDefault = true)
        {
            // Returning to default crossfades to defaultMusic without validating it, keeps the
            // previous target volume, and queues no follow-up track.
            if (returnToDefault)
            {
                currentMusic = defaultMusic;

                AudioSource temp = musicSourceA;
                musicSourceA = musicSourceB;
                musicSourceB = temp;

                // Loop is left at its default of false here, so the default track plays once.
                ApplyCueToAudioSource(musicSourceA, defaultMusic, true);

                musicSourceA.Play();

                if (nextSongTrigger != null)
                {
                    StopCoroutine(nextSongTrigger);
                }

                StopCoroutine("LerpMusic");
                StartCoroutine(LerpMusic(fadeSpeed));
            }
            else
            {
                // Without a default, the incoming source gets no clip, so the fade-out of the
                // previous track is all that is heard.
                AudioSource temp = musicSourceA;
                musicSourceA = musicSourceB;
                musicSourceB = temp;

                musicSourceA.clip = null;
                musicSourceA.Play();

                StopCoroutine("LerpMusic");
                StartCoroutine(LerpMusic(fadeSpeed));
            }
        }

        /// <summary>
        /// Add a new music to the queue
        /// </summary>
        /// <param name="nextSong">Next song to play</param>
        public void QueueMusic(AudioCue nextSong)
        {
            // Replaces any pending follow-up, so only the most recently queued song plays next.
            if (nextSongTrigger != null)
            {
                StopCoroutine(nextSongTrigger);
            }
            // Turning off the loop lets the current track end so that the queued song can start.
            musicSourceA.loop = false;
            nextSongTrigger = StartCoroutine(PlayMusicWhenTrackDone(nextSong));
        }

        /// <summary>
        /// Pause the music
        /// </summary>
        /// <param name="paused">Pause status</param>
        public void PauseMusic(bool paused)
        {
            // The flag also stops PlayMusicCue from starting tracks and holds any pending
            // follow-up until music resumes.
            this.musicPaused = paused;
            if (musicPaused)
            {
                musicSourceA.Pause();
            }
            else
            {
                musicSourceA.UnPause();
            }
        }

        /// <summary>
        /// Polls every frame until the music source is neither playing nor paused, then starts the
        /// next track at once; fadeSpeed float.MaxValue makes the volume jump to its target in a
        /// single step.
        /// </summary>
        private IEnumerator PlayMusicWhenTrackDone(AudioCue nextTrack)
        {
            // The field is read each frame, so a swap made by a newer PlayMusicCue is seen here.
            while (musicSourceA.isPlaying || musicPaused)
            {
                yield return null;
            }

            // A null next track leaves the music silent once the current track ends.
            if (nextTrack)
            {
                PlayMusicCue(nextTrack, float.MaxValue);
            }
        }

        /// <summary>
        /// Moves A up and B down by fadeSpeed per second until both reach their targets; for
        /// example, at fadeSpeed 0.5 a fade from 0 to 1 takes two seconds.
        /// </summary>
        private IEnumerator LerpMusic(float fadeSpeed)
        {
            while (musicSourceA.volume < musicTargetVolume || musicSourceB.volume > 0)
            {
                musicSourceA.volume = Mathf.MoveTowards(musicSourceA.volume, musicTargetVolume, fadeSpeed * Time.deltaTime);
                musicSourceB.volume = Mathf.MoveTowards(musicSourceB.volume, 0, fadeSpeed * Time.deltaTime);

                yield return null;
            }
        }

        /// <summary>
        /// Release sound back to the pool
        /// </summary>
        public void ReleaseSound(AudioSource audioSource)
        {
            // Returns the source to the pool; no owner is checked, so a source must not be used
            // after it is released.
            audioSourcePool.Put(audioSource);
        }

        /// <summary>
        /// Wait until an audio clip is loaded
        /// </summary>
        private IEnumerator WaitForLoadedClip(AudioSource audioSource)
        {
            // Waits only while the clip is in the Loading state; a null clip returns immediately.
            AudioClip clip = audioSource.clip;
            while (clip != null && clip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }

            // Error checking
            if (clip != null && clip.loadState != AudioDataLoadState.Loaded)
            {
                // Any state other than Loaded after waiting, including Unloaded or Failed, is
                // logged.
                Debug.LogError("failed to load clip: " + clip.name + ", loadState: " + clip.loadState);
            }

        }

        /// <summary>
        /// Runs for each auto-released handle: it waits for loading, then for playback to end, then
        /// releases the source and its group slot.
        /// </summary>
        private IEnumerator AutoReleaseCoroutine(PlayAudioHandle handle)
        {
            yield return StartCoroutine(this.WaitForLoadedClip(handle.source));

            // Checking time > 0 keeps a paused source held, since a paused source is not playing
            // but has not rewound; clearing the clip ends the wait.
            while ((handle.source.isPlaying || handle.source.time > 0f) && handle.source.clip != null)
            {
                yield return null;
            }

            // The callback runs before release, while handle.source is still configured.
            if (handle.autoReleasedCallback != null)
            {
                handle.autoReleasedCallback(handle);
            }

            ReleaseSound(handle.source);
            this.ReleaseHandleFromGroup(handle);
            // Clearing the coroutine tells StopAudioCue there is nothing left to stop.
            handle.coroutine = null;
        }

        /// <summary>
        /// Reactivates a source as it leaves the pool; sources are kept inactive while idle.
        /// </summary>
        private void GetAudioSourceCallback(AudioSource audioSource)
        {
            audioSource.gameObject.SetActive(true);
        }

        /// <summary>
        /// Resets a returned source to neutral settings so the next user starts clean; the clip
        /// count is lowered before the clip is cleared, for the same reason as in StopAudioCue.
        /// </summary>
        private void PutAudioSourceCallback(AudioSource audioSource)
        {
            UnloadAudioSourceClip(audioSource);

            audioSource.Stop();
            audioSource.clip = null;
            audioSource.outputAudioMixerGroup = null;
            audioSource.mute = false;
            audioSource.bypassEffects = false;
            audioSource.bypassListenerEffects = false;
            audioSource.bypassReverbZones = false;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.priority = 128;
            audioSource.volume = 1f;
            audioSource.pitch = 1f;
            audioSource.transform.position = Vector3.zero;
            audioSource.minDistance = 1.0f;
            audioSource.maxDistance = 500.0f;
            audioSource.spatialBlend = 0.0f;
            // Sources attached to other objects are brought back under the manager's source
            // parent.
            audioSource.transform.SetParent(audioSourceParent);

            // Detaching here stops an idle source from following the transform of its previous
            // user.
            BritetoAudioSource briteto = audioSource.gameObject.GetComponent<BritetoAudioSource>();
            if (briteto)
            {
                briteto.SetAttachedTransform(null);
            }

            audioSource.gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts a looping cue on a numbered layer, optionally clearing that layer first; it uses
        /// the given source or, if none is given, one from the pool, and returns null when neither
        /// is available.
        /// </summary>
        public LayeredMusicCue CreateAndPlayLayeredMusicCue(AudioCue cue, int layer = 1, float startVolume = 1, AudioSource source = null, bool stopSameLayerCues = false)
        {
            if (!this.ValidateAudioCue(cue, false))
            {
                return null;
            }

            LayeredMusicCue lmc = new LayeredMusicCue();
            lmc.audioCue = cue;
            lmc.layer = layer;
            lmc.source = source;

            // Same-layer cues are stopped before a source is taken, so their pooled sources can be
            // reused for this cue.
            if (stopSameLayerCues)
            {
                StopMusicCuesOnLayers(new int[] { layer });
            }

            if (source == null)
            {
                lmc.source = GetAudioSource();
            }

            if (lmc.source == null)
            {
                return null;
            }

            // The start volume is set before the cue is applied with ignoreVol true, so the cue's
            // volume range does not override it.
            lmc.source.volume = startVolume;
            ApplyCueToAudioSource(lmc.source, lmc.audioCue, true, true);
            lmc.source.Play();
            // Tracking the cue lets the layer stop and pause methods reach it later.
            layeredMusicList.Add(lmc);

            return lmc;
        }

        /// <summary>
        /// Replays an existing layered cue on its stored source; it returns false when the cue is
        /// null or fails validation.
        /// </summary>
        public bool PlayerLayeredMusicCue(LayeredMusicCue musicCue)
        {
            if (musicCue == null || !this.ValidateAudioCue(musicCue.audioCue, shouldLogMessages: false))
            {
                return false;
            }
            else
            {
                ApplyCueToAudioSource(musicCue.source, musicCue.audioCue, true, true);
                layeredMusicList.Add(musicCue);
                musicCue.source.Play();
                return true;
            }
        }

        /// <summary>
        /// Fades any source at fadeSpeed volume units per second; for example, 0 to 1 at 2 per
        /// second takes about half a second.
        /// </summary>
        public void LerpAudioVolume(AudioSource source, float targetVolume, float fadeSpeed)
        {
            StartCoroutine(LerpAudioVolumeCoroutine(source, targetVolume, fadeSpeed));
        }

        private IEnumerator LerpAudioVolumeCoroutine(AudioSource source, float targetVolume, float fadeSpeed)
        {
            // MoveTowards lands exactly on the target, so an exact inequality test still ends the
            // loop.
            while (source.volume != targetVolume)
            {
                source.volume = Mathf.MoveTowards(source.volume, targetVolume, fadeSpeed * Time.deltaTime);
                yield return null;
            }
        }

        /// <summary>
        /// The source goes back to the pool even if the caller supplied it to
        /// CreateAndPlayLayeredMusicCue.
        /// </summary>
        public void StopMusicCue(LayeredMusicCue musicCue)
        {
            if (musicCue.source != null)
            {
                musicCue.source.Stop();
                musicCue.source.clip = null;
                ReleaseSound(musicCue.source);
            }

            // Removal from the list happens even when the cue has no source.
            layeredMusicList.Remove(musicCue);
        }

        public void StopMusicCuesOnLayers(int[] layers)
        {
            // Iterating backwards lets entries be removed without skipping the next one.
            for (int i = layeredMusicList.Count - 1; i >= 0; i--)
            {
                if (layeredMusicList[i] != null)
                {
                    LayeredMusicCue lmc = layeredMusicList[i];
                    foreach (int layer in layers)
                    {
                        if (layer == lmc.layer)
                        {
                            if (lmc.source != null)
                            {
                                lmc.source.Stop();
                                lmc.source.clip = null;
                                ReleaseSound(lmc.source);
                            }
                            layeredMusicList.Remove(lmc);
                            // A cue has a single layer, so matching stops after the first hit.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses or resumes every tracked cue on the given layers and records the state on each
        /// cue; cues without a source are skipped.
        /// </summary>
        public void TogglePauseMusicCueOnLayer(bool pauseStatus, int[] layers)
        {
            foreach (LayeredMusicCue LMC in layeredMusicList)
            {
                foreach (int layer in layers)
                {
                    if (layer == LMC.layer && LMC.source != null)
                    {
                        if (pauseStatus)
                        {
                            LMC.source.Pause();
                        }
                        else
                        {
                            LMC.source.UnPause();
                        }
                        LMC.isPaused = pauseStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Pauses or resumes one cue; its isPaused flag is updated only when it has a source.
        /// </summary>
        public void TogglePauseMusicCue(bool pauseStatus, LayeredMusicCue musicCue)
        {
            if (musicCue.source != null)
            {
                if (pauseStatus)
                {
                    musicCue.source.Pause();
                }
                else
                {
                    musicCue.source.UnPause();
                }
                musicCue.isPaused = pauseStatus;
            }
        }

        /// <summary>
        /// Applies the pause state to every tracked layered cue, whatever its layer.
        /// </summary>
        public void TogglePauseAllMusicCues(bool pauseStatus)
        {
            foreach (LayeredMusicCue LMC in layeredMusicList)
            {
                if (LMC.source != null)
                {
                    if (pauseStatus)
                    {
                        LMC.source.Pause();
                    }
                    else
                    {
                        LMC.source.UnPause();
                    }
                    LMC.isPaused = pauseStatus;
                }
            }
        }

        /// <summary>
        /// Frees one group slot taken by PlayAudioCue; handle.cue must be set, since its group type
        /// is read.
        /// </summary>
        public void ReleaseHandleFromGroup(PlayAudioHandle handle)
        {
            if (handle != null && handle.cue.groupType)
            {
                AudioGroupInstance group;
                if (this.audioGroups.TryGetValue(handle.cue.groupType, out group))
                {
                    group.currentPlaying--;
                }
            }
        }
    }
}

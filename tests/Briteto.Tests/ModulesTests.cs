using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.Audio;
using Briteto.ContentLibrary.CheckpointModule;
using Briteto.ContentLibrary.Compliance;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.QuestModule;
using Briteto.ContentLibrary.SaveGameModule;
using Briteto.ContentLibrary.UIModule;
using Briteto.VELNETIX;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Saves = Briteto.ContentLibrary.SaveGameModule.BritetoSaveGameManager;

namespace Briteto.Tests
{
	// Set-up for the module tests: the app's data folder; input devices put back after each test.
	public abstract class ModulesTestBase : EngineTest
	{
		protected ModulesTestBase()
		{
			// CallerFilePath gives this file's path at compile time, so the project's Assets
			// folder is found from the source tree, which must be on disk.
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", Path.GetFullPath(Path.Combine(SourceDir(), "../../src/Assets")));
			new GameObject("Managers").AddComponent<BritetoBehaviourManager>();
		}

		static string SourceDir([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		public override void Dispose()
		{
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", null);
			// Player 0 and the joysticks are shared by every test, so anything a test connected,
			// disabled, pressed or moved is undone here.
			Player player = ReInput.players.GetPlayer(0);
			foreach (Joystick joystick in ReInput.controllers.Joysticks) ReInput.controllers.DisconnectJoystick(joystick);
			player.controllers.maps.SetAllMapsEnabled(true);
			player.SetButton(CLInputActions.UISubmit, false);
			player.SetAxis(CLInputActions.MoveHorizontal, 0f);
			base.Dispose();
		}

		protected static void Set(object o, string name, object value)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(o, value); return; }
			}
			throw new MissingFieldException(name);
		}

		// A component whose serialized fields are set before it wakes, as an asset gives them.
		protected static T Build<T>(string name, Action<T> setup = null, params Type[] others) where T : Component
		{
			var go = new GameObject(name, others);
			// Inactive until setup has run, because Unity holds back Awake on an inactive object.
			go.SetActive(false);
			var c = go.AddComponent<T>();
			setup?.Invoke(c);
			go.SetActive(true);
			return c;
		}

		// A resource the job loads, in the test's own data folder.
		protected string Resource(string path, string text)
		{
			// Files go under the test's PersistentPath, and the data path moves there, away from
			// the project folder set in the constructor. Repeat calls keep the same root.
			string root = Path.Combine(PersistentPath, "Assets"), file = Path.Combine(root, "Resources", path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", root);
			return file;
		}
	}

	// The framework modules (localisation, saves, audio, input, platform, status effects, quests, checkpoints), joined as a game joins them.
	public class ModulesTests : ModulesTestBase
	{

		class LanguageLog : MonoBehaviour, ILocalisationLanguageChanged
		{
			public readonly List<string> Codes = new List<string>();
			public void OnLanguageChanged(string code) => Codes.Add(code);
		}

		class ControllerLog : MonoBehaviour, IPlaformControllerChanged
		{
			public readonly List<string> Changes = new List<string>();
			public void OnPlatformControllerChanged(PlatformInputControllerType type, int player) => Changes.Add(type + ":" + player);
		}

		class QuestLog : MonoBehaviour, IQuestEventHandler
		{
			public readonly List<string> Log = new List<string>();
			public void OnQuestBegun() => Log.Add("begun");
			public void OnQuestCompleted() => Log.Add("completed");
			public void OnQuestObjectiveAlreadyCompleted() => Log.Add("already");
			public void OnQuestObjectiveCompleted() => Log.Add("objective");
			public void OnQuestFailed() => Log.Add("failed");
			public void OnQuestDisabled() => Log.Add("disabled");
			public void OnQuestAvailable() => Log.Add("available");
			public void OnQuestHandedIn() => Log.Add("handedin");
			public int GetGUID() => 99;
		}

		static BritetoTextMeshProAddOn TextAddOn(string name, bool localise = true)
		{
			var addOn = new GameObject(name, typeof(TextMeshProUGUI)).AddComponent<BritetoTextMeshProAddOn>();
			addOn.ShouldLocalise = localise;
			return addOn;
		}

		static LocalisationManager StartLocalisation(LocalisationLanguage language)
		{
			var lm = new GameObject("Localisation").AddComponent<LocalisationManager>();
			LocalisationManager.Initialise(language);
			StepUntil(() => lm.Initialised);
			// One more frame so text add-ons waiting on the table have shown it.
			Frames(1);
			return lm;
		}

		[Fact]
		public void LocalisationReadsTheStringTableAndTheTextAddOnsShowIt()
		{
			// tmp and text are set before localisation starts and legacy after. All three must end
			// up localised.
			var tmp = TextAddOn("tmp");
			tmp.SetText("ui_login_attempting_as", "ui_guest");
			var legacy = new GameObject("legacy", typeof(Text)).AddComponent<BritetoTextAddOn>();
			var text = new GameObject("text").AddComponent<BritetoText>();
			text.SetText("ui_guest");
			var lm = StartLocalisation(LocalisationLanguage.English_Australia);
			legacy.SetText("<b>ui_Today</b>");

			Assert.Equal("en-AU", lm.CurrentLanguageCode);
			// IDs match without regard to case, and an unknown ID comes back unchanged.
			Assert.Equal("Today", LocalisationManager.Get("UI_TODAY"));
			Assert.Equal("ui_no_such_id", LocalisationManager.Get("ui_no_such_id"));
			Assert.Equal("Subscribe to Premium to see the full form, analysis and predictions for every race.", LocalisationManager.Get("ui_premium_preview_summary_body"));
			// Parse replaces every ID inside a string, and the arguments are localised before they
			// fill the text.
			Assert.Equal("Guest: Today", LocalisationManager.Parse("ui_guest: ui_Today"));
			Assert.Equal("Logging in as Guest...", LocalisationManager.Parse("ui_login_attempting_as", false, "ui_guest"));
			Assert.Equal("<color=red>Today</color>", LocalisationManager.ParseWithRichTextTags("<color=red>ui_Today</color>"));
			Assert.Equal("Logging in as Guest...", tmp.TextComponent.text);
			Assert.Equal("<b>Today</b>", legacy.TextComponent.text);
			Assert.Equal("Guest", text.text);
		}

		[Fact]
		public void LanguageFallsBackToOfficialThenSystemThenFirstAndChangesReachListeners()
		{
			// The columns are de, en, fr-CA and it. There is no en-GB, es or ja, so the cases
			// below must fall back.
			Resource("Game/Localisation/Common.csv", "ID,de,en,fr-CA,it\nui_hello,Hallo,Hello,Bonjour,Ciao\n");
			var log = new GameObject("log").AddComponent<LanguageLog>();
			LocalisationManager.AddLanguageChangedListener(log);
			var tmp = TextAddOn("tmp");
			tmp.SetText("ui_hello", true);
			var lm = StartLocalisation(LocalisationLanguage.French_Canada);
			Assert.Equal("Bonjour", tmp.TextComponent.text);

			// The culture is changed for each case and put back in finally, so it cannot leak into
			// other tests.
			var culture = CultureInfo.CurrentCulture;
			try
			{
				// en-GB falls back to en. es-ES has no column, so the it-IT system culture gives
				// it. ja and a ja-JP system have none, so the first column, de, is used.
				foreach (var (code, system, expected, chosen) in new[] { ("en-GB", "ja-JP", "Hello", "en"), ("es-ES", "it-IT", "Ciao", "it"), ("ja", "ja-JP", "Hallo", "de") })
				{
					CultureInfo.CurrentCulture = new CultureInfo(system);
					// Counted before the change, so the wait ends only on a new notice.
					int heard = log.Codes.Count;
					lm.ChangeLanguage(code);
					StepUntil(() => log.Codes.Count > heard);
					Frames(1);
					Assert.Equal(chosen, log.Codes.Last());
					Assert.Equal(expected, tmp.TextComponent.text);
				}
			}
			finally { CultureInfo.CurrentCulture = culture; }
			// The first code heard comes from Initialise, before any change.
			Assert.Equal(new[] { "fr-CA", "en", "it", "de" }, log.Codes);
		}

		static void LoadProfiles(int count)
		{
			bool? loaded = null;
			Saves.Initialise<BritetoProfile>(count);
			Saves.LoadAll<BritetoProfile>(0, ok => loaded = ok);
			StepUntil(() => loaded != null);
			Assert.True(loaded);
		}

		[Fact]
		public void SaveGamesSaveLoadSwitchAndDeleteProfileFiles()
		{
			new GameObject("Saves").AddComponent<Saves>();
			LoadProfiles(2);
			// Nothing has changed since loading, so there is no save. After the progress change,
			// one save writes slot 0's file and clears the dirty mark.
			Assert.False(Saves.SaveIfDirty());
			Saves.Active.IncrementAchievementProgress("wins", 5, 2);
			Assert.True(Saves.SaveIfDirty());
			string file = Path.Combine(PersistentPath, "SaveData0.save");
			Assert.True(File.Exists(file));
			Assert.True(Saves.Active.HasSaved());
			// Saved within the last minute, in seconds since the epoch.
			Assert.InRange(Saves.Active.LastTimeSaved, TimeManager.GetSecondsSinceEpoch() - 60, TimeManager.GetSecondsSinceEpoch());
			Assert.False(Saves.SaveIfDirty());

			// Reinitialising with three slots reads slot 0 back from its file. Slot 1 has never
			// been saved.
			LoadProfiles(3);
			Assert.Equal(2, Saves.Active.GetProgress("wins"));
			Assert.False(Saves.HasSaved(1));
			Saves.SetActiveProfile<BritetoProfile>(1);
			Assert.Same(Saves.Profiles[1], Saves.Active);
			Saves.DeleteProfile<BritetoProfile>(0);
			// Deleting removes the file and leaves slot 0 as a fresh profile with no progress.
			Assert.False(File.Exists(file));
			Assert.Equal(0, Saves.Profiles[0].GetProgress("wins"));
		}

		[Fact]
		public void ProfilesRoundTripAsJsonAndBsonWithAndWithoutXor()
		{
			var profile = new BritetoProfile { LastTimeSaved = 1234 };
			profile.IncrementAchievementProgress("wins", 3, 3);
			foreach (bool xor in new[] { false, true })
			{
				string text = BritetoSaveGameSerializer.GetSerializedDataWithPolyMorphism(profile, xor);
				// With xor on, the key name no longer shows in the text.
				Assert.Equal(!xor, text.Contains("\"wins\""));
				var back = BritetoSaveGameSerializer.DeserializePolymorphism<BritetoProfile>(System.Text.Encoding.UTF8.GetBytes(text), xor);
				Assert.Equal((3, 1, 1234), (back.GetProgress("wins"), back.GetAchievementsUnlocked(), back.LastTimeSaved));
				// Reading with the other xor setting gives null rather than an exception.
				Assert.Null(BritetoSaveGameSerializer.DeserializePolymorphism<BritetoProfile>(System.Text.Encoding.UTF8.GetBytes(text), !xor));
			}
			string file = Path.Combine(PersistentPath, "profile.bson");
			using (var stream = new FileStream(file, FileMode.Create)) BritetoSaveGameSerializer.SerializeToFile(profile, stream);
			using (var stream = new FileStream(file, FileMode.Open))
			{
				var back = BritetoSaveGameSerializer.Deserialize<BritetoProfile>(stream);
				Assert.Equal((3, 1, 1234), (back.GetProgress("wins"), back.GetAchievementsUnlocked(), back.LastTimeSaved));
			}
		}

		static AudioClip Clip(string name, float length)
		{
			var clip = new AudioClip { length = length };
			clip.name = name;
			return clip;
		}

		static AudioCue Cue(string name, params AudioClip[] clips)
		{
			var cue = ScriptableObject.CreateInstance<AudioCue>();
			cue.name = name;
			cue.soundClips = clips;
			cue.spatialBlend = 0f;
			cue.ResetRange();
			return cue;
		}

		/// <summary>
		/// Sorted and joined so the result doesn't depend on which pooled source plays which clip.
		/// Empty when nothing plays.
		/// </summary>
		static string Playing(BritetoAudioManager am) =>
			string.Join(",", am.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n));

		[Fact]
		public void AudioCuesPlayOnPooledSourcesWithoutRepeatingAClipAndAreReleasedWhenDone()
		{
			var am = new GameObject("Audio").AddComponent<BritetoAudioManager>();
			// Two sources in the pool, so a third play while both are busy returns null.
			am.Initialise(2);
			var cue = Cue("hit", Clip("a", 0.5f), Clip("b", 0.5f), Clip("c", 0.5f));
			var target = new GameObject("target");
			var first = am.PlayAudioCueWithHandle(cue, target.transform);
			bool released = false;
			first.autoReleasedCallback = h => released = true;
			target.transform.position = new Vector3(5f, 0f, 0f);
			Frames(1);
			// A handle made with a transform follows it each frame.
			Assert.Equal(new Vector3(5f, 0f, 0f), first.source.transform.position);
			var second = am.PlayAudioCueWithHandle(cue, Vector3.zero);
			// Two plays of one cue never start on the same clip.
			Assert.NotSame(first.source.clip, second.source.clip);
			Assert.Null(am.PlayAudioCueWithHandle(cue, Vector3.zero));
			Frames(40);
			Assert.True(released);
			Assert.False(first.source.gameObject.activeSelf);

			AudioClip last = null;
			// Twelve plays in a row never repeat the clip just played. Each is stopped so its
			// source goes back to the pool of two.
			for (int i = 0; i < 12; i++)
			{
				var handle = am.PlayAudioCueWithHandle(cue, Vector3.zero, false);
				Assert.NotSame(last, handle.source.clip);
				last = handle.source.clip;
				am.StopAudioCue(handle);
			}
		}

		[Fact]
		public void AudioGroupsLimitInstancesAndSequencesKeepTheirOrderAndDelays()
		{
			var am = new GameObject("Audio").AddComponent<BritetoAudioManager>();
			am.Initialise(4);
			var group = ScriptableObject.CreateInstance<AudioGroup>();
			// One instance at a time: a second play is refused while the 0.2 s alarm lasts and
			// allowed after it ends.
			group.maxInstances = 1;
			var alarm = Cue("alarm", Clip("alarm", 0.2f));
			alarm.groupType = group;
			Assert.NotNull(am.PlayAudioCueWithHandle(alarm, Vector3.zero));
			Assert.Null(am.PlayAudioCueWithHandle(alarm, Vector3.zero));
			Frames(20);
			var again = am.PlayAudioCueWithHandle(alarm, Vector3.zero, false);
			Assert.NotNull(again);
			// Stopping frees the group's slot at once, without waiting for the clip to end.
			am.StopAudioCue(again);
			Assert.NotNull(am.PlayAudioCueWithHandle(alarm, Vector3.zero));
			Frames(20);

			var sequence = ScriptableObject.CreateInstance<AudioSequence>();
			// a runs 0.5 s, then b runs 1 s. c does not wait for b to end, so for a time b and c
			// play together.
			sequence.sequence = new[]
			{
				new SequenceCue { cue = Cue("a", Clip("a", 0.5f)) },
				new SequenceCue { cue = Cue("b", Clip("b", 1f)) },
				new SequenceCue { cue = Cue("c", Clip("c", 1f)), delay = 0.3f, playAfterPrevious = false },
			};
			am.PlayAudioEvent(sequence);
			Frames(15);
			Assert.Equal("a", Playing(am));
			Frames(21);
			Assert.Equal("b", Playing(am));
			Frames(18);
			Assert.Equal("b,c", Playing(am));
			Frames(120);
			Assert.Equal("", Playing(am));
		}

		[Fact]
		public void MusicCrossFadesAndVolumesGoThroughTheMixer()
		{
			var am = new GameObject("Audio").AddComponent<BritetoAudioManager>();
			am.Initialise(1);
			var one = Cue("one", Clip("one", 30f));
			var two = Cue("two", Clip("two", 30f));
			am.PlayMusicCue(one, 2f);
			Frames(35);
			am.PlayMusicCue(two, 2f);
			var sources = am.GetComponentsInChildren<AudioSource>();
			AudioSource a = sources.First(s => s.clip?.name == "one"), b = sources.First(s => s.clip?.name == "two");
			Frames(15);
			Assert.InRange(a.volume, 0.45f, 0.55f);
			Assert.InRange(b.volume, 0.45f, 0.55f);
			Frames(20);
			Assert.Equal((0f, 1f), (a.volume, b.volume));

			am.SetMusicVolume(0.25f);
			// With no mixer loaded, setting the music volume has no effect.
			Assert.Equal(1f, am.GetMusicVolume());
			var mixer = new AudioMixer();
			var master = new AudioMixerGroup { audioMixer = mixer };
			master.name = "Master";
			am.LoadAudioMixer(new[] { master });
			Set(am, "useLinearToDBvolumeIncreaseCurve", true);
			// Keys (0,0) and (1,1) with slope 1 make a straight line, so the volume read back
			// matches the linear value asked for.
			Set(am, "linearToDBvolumeIncreaseCurve", new AnimationCurve { keys = new[] { new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f) } });
			am.SetMusicVolume(0.25f);
			// The change eases in. Part way through it reads 0.6 to 0.65, and 40 frames later it
			// reaches 0.25. SFX volume stays at 1.
			Frames(30);
			Assert.InRange(am.GetMusicVolume(), 0.6f, 0.65f);
			Frames(40);
			Assert.Equal(0.25f, am.GetMusicVolume(), 3);
			Assert.Equal(1f, am.GetSFXVolume());
		}

		[Fact]
		public void FootstepsFollowTheGroundAndTheOcclusionZoneCrossFades()
		{
			var am = new GameObject("Audio").AddComponent<BritetoAudioManager>();
			am.Initialise(2);
			FootstepData Steps(string name, params PhysicMaterial[] surfaces)
			{
				var data = ScriptableObject.CreateInstance<FootstepData>();
				data.surfaceTypes = surfaces;
				data.lightCue = Cue(name + "Light", Clip(name + "Light", 0.1f));
				data.heavyCue = Cue(name + "Heavy", Clip(name + "Heavy", 0.1f));
				return data;
			}
			var grassMaterial = new PhysicMaterial();
			grassMaterial.name = "Grass";
			var feet = Build<FootstepCue>("feet", f =>
			{
				Set(f, "defaultStepData", Steps("stone"));
				Set(f, "footstepMaterials", new[] { Steps("grass", grassMaterial) });
			});
			var ground = new PhysicMaterial();
			// Unity adds " (Instance)" to instanced material names, and this name must still match
			// the Grass material.
			ground.name = "Grass (Instance)";
			Frames(15);
			feet.currentGround = ground;
			feet.FootstepLight();
			// A heavy step straight after a light one doesn't sound, so only grassLight plays.
			feet.FootstepHeavy();
			Assert.Equal("grassLight", Playing(am));
			Frames(15);
			// A ground with no matching data falls back to defaultStepData, stone.
			ground.name = "Sand (Instance)";
			feet.FootstepHeavy();
			Assert.Equal("stoneHeavy", Playing(am));

			AudioSource Source(string name) { var s = new GameObject(name).AddComponent<AudioSource>(); s.volume = 0.8f; return s; }
			AudioSource inside = Source("inside"), outside = Source("outside");
			var zone = Build<AudioOcclusionZone>("zone", z =>
			{
				Set(z, "enableSounds", new[] { inside });
				Set(z, "disableSounds", new[] { outside });
				Set(z, "lerpTime", 0.5f);
			}, typeof(BoxCollider));
			zone.GetComponent<BoxCollider>().isTrigger = true;
			// Unity sends trigger messages only when one of the two colliders has a Rigidbody.
			// Kinematic keeps it from falling.
			var player = new GameObject("player", typeof(SphereCollider), typeof(Rigidbody)) { tag = "Player" };
			player.transform.position = new Vector3(10f, 0f, 0f);
			player.GetComponent<Rigidbody>().isKinematic = true;
			// The zone silences its enable sounds from the start, before the player is in.
			Assert.Equal(0f, inside.volume);
			// The player starts outside the zone, so the move below crosses into it.
			Frames(2);
			player.transform.position = Vector3.zero;
			Frames(40);
			// Inside fades back to its own 0.8 and outside to nearly 0 over the 0.5 s lerp.
			// Leaving reverses both.
			Assert.InRange(inside.volume, 0.75f, 0.8f);
			Assert.InRange(outside.volume, 0f, 0.05f);
			player.transform.position = new Vector3(10f, 0f, 0f);
			Frames(40);
			Assert.InRange(inside.volume, 0f, 0.05f);
			Assert.InRange(outside.volume, 0.75f, 0.8f);
		}

		[Fact]
		public void InputActionsReachThePossessedControllerAndControllerChangesReachTheGlyphs()
		{
			var im = new GameObject("Input").AddComponent<BritetoInputManager>();
			var glyph = Build<BritetoConsoleGlyphImageAddOn>("glyph", g =>
			{
				g.ConsoleGlyph = new ConsoleControllerSprite { KeyboardMouseWin = new Sprite(), GenericController = new Sprite() };
				g.PlayerInputControllerType = PlayerInputControllerType.PrimaryPlayerOnly;
			}, typeof(Image));
			var log = new GameObject("log").AddComponent<ControllerLog>();
			BritetoInputManager.AddPlatformControllerChangedListener(log);
			Player player = ReInput.players.GetPlayer(0);
			int index;

			player.SetButton(CLInputActions.UISubmit, true);
			Frames(1);
			// A press is reported on its first frame only, for player index 0. On the next frame
			// it is held, not pressed.
			Assert.True(im.ActionPressed(CLInputActions.UISubmit, out index, false));
			Assert.Equal(0, index);
			Frames(1);
			Assert.False(BritetoInputManager.ActionPressedS(CLInputActions.UISubmit));
			Assert.True(im.ActionHeld(CLInputActions.UISubmit, out index));
			// With None pushed for UI input, a fresh press is seen only when ActionPressed's last
			// argument is true.
			im.PushUiInputController(PlayerInputControllerType.None, false);
			// Released for a frame so the next SetButton is a new press.
			player.SetButton(CLInputActions.UISubmit, false);
			Frames(1);
			player.SetButton(CLInputActions.UISubmit, true);
			Frames(1);
			Assert.False(im.ActionPressed(CLInputActions.UISubmit, out index, false));
			Assert.True(im.ActionPressed(CLInputActions.UISubmit, out index, true));
			im.PopUiInputController(PlayerInputControllerType.None, false);

			var character = new GameObject("character").AddComponent<BritetoInputControllerCharacter>();
			im.HumanPossess(0, character);
			player.SetAxis(CLInputActions.MoveHorizontal, 0.5f);
			Frames(1);
			// The possessed character receives player 0's horizontal axis as AxisLeft.x.
			Assert.Equal(new Vector2(0.5f, 0f), character.AxisLeft);

			var connected = new List<int>();
			im.OnControllerConnectedEvent.AddListener(connected.Add);
			var pad = ReInput.controllers.ConnectJoystick("Pad", Guid.NewGuid());
			Frames(1);
			// Connecting a pad raises the connected event for player 0, tells listeners
			// GenericController and swaps the glyph's sprite. Disconnecting puts the keyboard
			// sprite back.
			Assert.Equal(new[] { 0 }, connected);
			Assert.Equal(new[] { "GenericController:0" }, log.Changes);
			Assert.Same(glyph.ConsoleGlyph.GenericController, glyph.ImageComponent.sprite);
			ReInput.controllers.DisconnectJoystick(pad);
			Frames(1);
			Assert.Same(glyph.ConsoleGlyph.KeyboardMouseWin, glyph.ImageComponent.sprite);

			im.SetPrimaryPlayerIndex(0, true, true, false);
			Assert.Equal((CLInputMaps.UI, 0), (BritetoInputManager.GetPrimaryMap(), im.PausingPlayerIndex));
			// The disconnect and the primary-player change together add two KeyboardMouse notices.
			Assert.Equal(new[] { "GenericController:0", "KeyboardMouse:0", "KeyboardMouse:0" }, log.Changes);
		}

		[Fact]
		public void GlyphTagsTurnIntoSpriteTagsFromConsoleThenGenericDefinitions()
		{
			// Jump is a console glyph with one sprite per controller type. Coin and Star are
			// generic, and only coin exists in GenericSprites.
			Resource("Glyphs/Glyphs.json", "{\"type\":\"GlyphActionDefinitions\",\"fields\":{" +
				"\"controllerSpriteAssets\":{\"None\":\"GenericSprites\",\"KeyboardMouseWin\":\"KeyboardSprites\",\"GenericController\":\"PadSprites\"}," +
				"\"consoleGlyphActionDefinitions\":[{\"ActionName\":\"Jump\",\"GlyphData\":\"JumpGlyph\"}]," +
				"\"genericGlyphActionDefinitions\":[{\"ActionName\":\"Coin\",\"SpriteAsset\":\"coin\"},{\"ActionName\":\"Star\",\"SpriteAsset\":\"star\"}]}}");
			Resource("Glyphs/JumpGlyph.json", "{\"type\":\"GlyphData\",\"fields\":{\"glyph\":{\"KeyboardMouseWin\":\"key_space\",\"GenericController\":\"pad_a\"}}}");
			foreach (var (asset, sprite) in new[] { ("GenericSprites", "coin"), ("KeyboardSprites", "key_space"), ("PadSprites", "pad_a") })
				Resource("Glyphs/" + asset + ".json", "{\"type\":\"TMP_SpriteAsset\",\"fields\":{\"spriteCharacterTable\":[{\"name\":\"" + sprite + "\"}]}}");
			new GameObject("Input").AddComponent<BritetoInputManager>();
			// The definitions must be set before the screen manager wakes, hence Build.
			Build<BritetoScreenManager>("Screens", s => Set(s, "glyphActionDefinitions", Resources.Load<GlyphActionDefinitions>("Glyphs/Glyphs")));
			var prompt = TextAddOn("prompt", false);
			// Localisation is off so "&Jump;" reaches the glyph parser as written.
			prompt.SupportsGlyphTag = true;
			prompt.SetText("&Jump; to jump", true);
			Frames(1);
			Assert.Equal("<sprite=\"KeyboardSprites\" name=\"key_space\"> to jump", prompt.TextComponent.text);
			Assert.Equal("KeyboardSprites", prompt.TextComponent.spriteAsset.name);

			ReInput.controllers.ConnectJoystick("Pad", Guid.NewGuid());
			// Two frames for the connection to reach the text.
			Frames(2);
			Assert.Equal("<sprite=\"PadSprites\" name=\"pad_a\"> to jump", prompt.TextComponent.text);
			// Star names a sprite the asset lacks, so it comes out as Unknown. Nope has no
			// definition and stays as red text. The ref takes the generic sprite asset.
			TMP_SpriteAsset spriteAsset = null;
			Assert.Equal("<sprite=\"GenericSprites\" name=\"coin\"> <sprite=\"Unknown\" name=\"Unknown\"> <color=\"red\">&Nope;</color>",
				BritetoGlyphTagUtils.ParseGlyphTags("&Coin; &Star; &Nope;", ref spriteAsset));
			Assert.Equal("GenericSprites", spriteAsset.name);
		}

		[Fact]
		public void PlatformSignsUsersInAndOutPausesAndAchievementsProgressOnTheActiveProfile()
		{
			var pm = Build<PlatformManager>("Platform", p => p.testUserName = true);
			Assert.True(PlatformManager.IsUserSignedIn());
			Assert.Equal("Test", PlatformManager.GetUserName());
			var events = new List<string>();
			pm.OnPrimaryUserSignedOutEvent.AddListener(n => events.Add("out " + n));
			pm.OnPrimaryUserSignedInEvent.AddListener(n => events.Add("in " + n));
			pm.GetPlatformUtility().SetUser(PlatformManager.SignedOutUserName);
			Assert.False(PlatformManager.IsUserSignedIn());
			pm.GetPlatformUtility().SetUser("Annabel");
			Assert.Equal(new[] { "out None", "in Annabel" }, events);
			pm.OnApplicationPausedEvent.Invoke();
			Assert.True(PlatformManager.IsApplicationPaused());
			pm.OnApplicationResumeEvent.Invoke();
			Assert.False(PlatformManager.IsApplicationPaused());

			var name = TextAddOn("userName", false);
			var switcher = Build<PrimaryUserSwitcher>("switcher", s =>
			{
				Set(s, "userNameText", name);
				Set(s, "userNameTextPanel", new GameObject("namePanel"));
				Set(s, "switchUserTextPanel", new GameObject("switchPanel"));
			}, typeof(Button));
			Frames(1);
			Assert.Equal("Annabel", name.TextComponent.text);
			Assert.True(GameObject.Find("namePanel").activeSelf);
			// GameObject.Find sees only active objects, so null means the switch-user panel is
			// hidden.
			Assert.Null(GameObject.Find("switchPanel"));

			new GameObject("Saves").AddComponent<Saves>();
			LoadProfiles(1);
			var win = ScriptableObject.CreateInstance<AchievementsData>();
			win.name = "Win3";
			win.maxProgression = 3;
			Build<AchievementManager>("Achievements", a => Set(a, "achievementsList", new List<AchievementsData> { win }));
			var trigger = Build<AchievementTrigger>("trigger", t => Set(t, "achievementName", "Win3"));
			// Progress is now 2 of 3, and an unknown name changes nothing.
			AchievementManager.IncrementProgress("Win3", 2);
			AchievementManager.IncrementProgress("NoSuchAchievement");
			Assert.Equal((2, 0), (Saves.Active.GetProgress("Win3"), Saves.Active.GetAchievementsUnlocked()));
			// Triggering twice after 2 stops at maxProgression, 3, and unlocks the achievement
			// once.
			trigger.TriggerAchievement();
			trigger.TriggerAchievement();
			Frames(2);
			Assert.Equal((3, 1), (Saves.Active.GetProgress("Win3"), Saves.Active.GetAchievementsUnlocked()));
			// The progress marked the profile dirty.
			Assert.True(Saves.SaveIfDirty());
		}

		static int Hash(string name) => BritetoStatusEffectManager.HashString(name);

		static BritetoStatusEffectManager StatusEffects(string definitions)
		{
			var defs = ScriptableObject.CreateInstance<StatusEffectDefinitions>();
			JsonUtility.FromJsonOverwrite("{\"statusEffectDefinitions\":[" + definitions + "]}", defs);
			return Build<BritetoStatusEffectManager>("StatusEffects", m =>
			{
				Set(m, "statusEffectDefinitions", new List<StatusEffectDefinitions> { defs });
				Set(m, "statusEffectPoolSize", 8);
				Set(m, "statusEffectDataPoolSize", 2);
			});
		}

		/// <summary>
		/// Numbers are written with InvariantCulture so 0.5 never becomes 0,5 under other cultures,
		/// which would break the JSON.
		/// </summary>
		static string Effect(string name, string type, string stack, float duration, float value, string accumulate) =>
			$"{{\"statusEffectName\":\"{name}\",\"statusEffectTypeName\":\"{type}\",\"stackMode\":\"{stack}\",\"duration\":{duration.ToString(CultureInfo.InvariantCulture)},\"value\":{value.ToString(CultureInfo.InvariantCulture)},\"accumulationMode\":\"{accumulate}\"}}";

		[Fact]
		public void StatusEffectsAccumulateWhileTheyLastAndEndAsFramesPass()
		{
			// Haste's duration of -1 keeps it until removed. Poison's 0.5 s runs out within the
			// frames below.
			var manager = StatusEffects(Effect("Poison", "Damage", "Stack", 0.5f, 2f, "Add") + "," + Effect("Haste", "Speed", "Stack", -1f, 1.5f, "Add"));
			var hero = new GameObject("hero").AddComponent<BritetoBehaviour>();
			var removed = new List<string>();
			// Fires both when an effect runs out and when it is removed.
			manager.onRemoveStatusEffect = (owner, effect) => removed.Add(effect.Definition.StatusEffectName);
			manager.AddStatusEffect(hero, "Poison", null);
			manager.AddStatusEffect(hero, "Haste", null);
			Frames(1);
			int damage = Hash("Damage");
			Assert.True(manager.HasStatusEffect(hero, Hash("Poison")));
			Assert.True(manager.GetAccumulatedValue(hero, damage, out float value));
			Assert.Equal(2f, value);
			Frames(31);
			Assert.False(manager.HasStatusEffectOfType(hero, damage));
			Assert.Equal(new[] { "Poison" }, removed);
			manager.RemoveStatusEffect(hero, "Haste");
			Frames(1);
			Assert.False(manager.GetAccumulatedValue(hero, Hash("Speed"), out value));
			Assert.Equal(new[] { "Poison", "Haste" }, removed);
		}

		[Fact]
		public void StackingEffectsAddUpWhileReplacingOnesRestartTheirTime()
		{
			var manager = StatusEffects(Effect("Poison", "Damage", "Stack", 1f, 2f, "Add") + "," + Effect("Burn", "Damage", "Replace", 0.5f, 3f, "Add") + "," +
				Effect("Haste", "Speed", "Stack", 1f, 1.5f, "Multiply") + "," + Effect("Slow", "Speed", "Stack", 1f, 0.5f, "Multiply") + "," + Effect("Flash", "Blind", "Stack", 0f, 1f, "Max"));
			var hero = new GameObject("hero").AddComponent<BritetoBehaviour>();
			int damage = Hash("Damage"), speed = Hash("Speed"), blind = Hash("Blind");
			float Value(int type) => manager.GetAccumulatedValue(hero, type, out float v) ? v : -1f;
			foreach (string name in new[] { "Poison", "Poison", "Burn", "Burn", "Haste", "Haste", "Slow", "Flash" })
				manager.AddStatusEffect(hero, name, null);
			Frames(1);
			Assert.Equal(2, manager.GetStatusEffectCount(hero, Hash("Poison")));
			Assert.Equal(1, manager.GetStatusEffectCount(hero, Hash("Burn")));
			// Poison stacks, 2 + 2, and Burn replaces itself, 3, so damage is 7. Speed multiplies:
			// 1.5 × 1.5 × 0.5 = 1.125. Flash, with no duration, is gone a frame later.
			Assert.Equal((7f, 1.125f, 1f), (Value(damage), Value(speed), Value(blind)));
			Frames(1);
			Assert.Equal(-1f, Value(blind));
			Frames(22);
			// Adding Burn again restarts its 0.5 s, so it still counts 20 frames on. 14 frames
			// after that, only the two Poisons, 4, remain.
			manager.AddStatusEffect(hero, "Burn", null);
			Frames(20);
			Assert.Equal(7f, Value(damage));
			Frames(14);
			Assert.Equal(4f, Value(damage));
		}

		[Fact]
		public void QuestsCompleteTheirObjectivesAndHandingInUnlocksQuestsWhosePrerequisitesAreMet()
		{
			void Quest(string name, string fields) => Resource("Game/Quests/" + name + ".json", "{\"type\":\"QuestData\",\"fields\":{" + fields + "}}");
			Quest("Q1", "\"objectiveCount\":2,\"defaultStatus\":\"Active\",\"activateOnCompletion\":[\"Q2\"]");
			Quest("Q2", "\"defaultStatus\":\"Disabled\",\"prerequisites\":[\"Q1\"],\"collectionStyle\":true,\"objectiveCount\":2");
			Quest("Q3", "\"defaultStatus\":\"Disabled\",\"prerequisites\":[\"Q1\",\"Q4\"]");
			Quest("Q4", "\"defaultStatus\":\"Available\"");
			Quest("Q5", "\"defaultStatus\":\"Disabled\",\"prerequisites\":[\"Q1\",\"Q2\"]");
			// Q4 is already handed in and Q3 already counts Q4 as met, so Q3 waits only on Q1.
			var saved = new Dictionary<string, QuestProgress>
			{
				["Q3"] = new QuestProgress { completedPrerequisites = { "Q4" } },
				["Q4"] = new QuestProgress { status = QuestStatus.HandedIn },
			};
			var qm = new GameObject("Quests").AddComponent<QuestManager>();
			qm.Initialise(saved);
			QuestData q1 = qm.GetQuest("Q1"), q2 = qm.GetQuest("Q2");
			QuestStatus Status(string quest) => qm.GetQuestStatus(qm.GetQuest(quest));
			var log1 = new GameObject("log1").AddComponent<QuestLog>();
			var log2 = new GameObject("log2").AddComponent<QuestLog>();
			qm.AddQuestListener(q2, log2);
			Assert.Equal(QuestStatus.HandedIn, Status("Q4"));

			qm.ObjectiveComplete(q1, 1);
			// Completing objective 1 twice counts once, so completion stays 1 of 2.
			qm.ObjectiveComplete(q1, 1);
			qm.ObjectiveComplete(q2);
			// log1 joins only now, so it hears nothing from the calls above.
			qm.AddQuestListener(q1, log1);
			Assert.Equal((QuestStatus.Active, 1), (Status("Q1"), qm.GetQuestCompletion(q1)));
			qm.ObjectiveComplete(q1, 2);
			Assert.Equal(QuestStatus.Completed, Status("Q1"));
			qm.SetQuestHandedIn(q1);
			// Handing in Q1 makes Q2 Active through activateOnCompletion and Q3 Available. Q5
			// still needs Q2.
			Assert.Equal((QuestStatus.Active, QuestStatus.Available, QuestStatus.Disabled), (Status("Q2"), Status("Q3"), Status("Q5")));
			qm.ObjectiveComplete(q2);
			qm.ObjectiveComplete(q2);
			qm.SetQuestHandedIn(q2);
			Assert.Equal(QuestStatus.Available, Status("Q5"));
			Assert.Equal(new[] { "begun", "completed", "objective", "handedin" }, log1.Log);
			Assert.Equal(new[] { "disabled", "available", "begun", "objective", "completed", "objective", "handedin" }, log2.Log);
		}

		[Fact]
		public void CheckpointsUpdateAndRevertEveryRegisteredObject()
		{
			var manager = new GameObject("Checkpoints").AddComponent<BritetoCheckpointManager>();
			var box = new GameObject("box");
			var door = new GameObject("door");
			BritetoCheckpointData boxData = new BritetoCheckpointData(), doorData = new BritetoCheckpointData();
			Assert.True(manager.RegisterCheckpointData(11, boxData, () => boxData.cachedPosition = box.transform.position, () => box.transform.position = boxData.cachedPosition));
			// Id 0 and an id already taken are refused.
			Assert.False(manager.RegisterCheckpointData(0, new BritetoCheckpointData(), () => { }, () => { }));
			Assert.False(manager.RegisterCheckpointData(11, new BritetoCheckpointData(), () => { }, () => { }));
			// The name-hash form accepts 11 even though the plain form already holds it.
			Assert.True(manager.RegisterCheckpointDataUsingNameHash(11, doorData, () => doorData.cachedRotation = door.transform.rotation, () => door.transform.rotation = doorData.cachedRotation));
			int reverts = 0;
			manager.OnRevertToCheckpointDataEvent += m => reverts++;
			box.transform.position = Vector3.one;
			// Only the box moves before this update, so the door's saved rotation is identity.
			manager.UpdateCheckpointData();
			box.transform.position = Vector3.up * 9f;
			door.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			manager.RevertToCheckpointData();
			Assert.Equal(Vector3.one, box.transform.position);
			Assert.Equal(Quaternion.identity, door.transform.rotation);
			// One revert raises the event once.
			Assert.Equal(1, reverts);
		}
	}
}

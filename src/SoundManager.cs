/*
 * Plays sound effects and music through AudioSource objects created once per name, cached in the
 * static sounds table and parented under the "Sounds" or "Music" child depending on whether the
 * name contains "mus_". The static Play applies a short anti-repeat window, scales the volume by
 * the user's settings and starts the LoadAndPlayAudioSource coroutine on the scene instance. That
 * coroutine loads a clip from Resources or an asset bundle on a cache miss, then plays it.
 * ChangeTweenMusic cross-fades between music tracks through a callback that runs once the new clip
 * is ready, and curMusic and cur_music_volume let resumeMusic restart the last requested track.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SoundManager : MonoBehaviourExt {
    private static SoundManager _instance;
	
	public static float cur_music_volume = 0.2f;
	public static float music_volume_multiplier = 0.7f;
	public static float sound_volume_multiplier = 0.5f;
	
	/// <summary>
	/// Found lazily by the GameObject name "SoundManager", so the scene must hold an object of that
	/// name carrying this component before any static call that uses instance.
	/// </summary>
	public static SoundManager instance{ get { if(_instance==null)_instance=GameObject.Find("SoundManager").GetComponent<SoundManager>();  return _instance;}}
	
	/// <summary>
	/// Maps a sound name to its AudioSource; a destroyed source stays here as a key until
	/// LoadAndPlayAudioSource replaces it.
	/// </summary>
	private static Hashtable sounds = new Hashtable();
	private static string curMusic = string.Empty;
	
	private Transform _soundsContainer;
	private Transform _musicContainer;
	
	private Transform soundsContainer {
		get {
			if (_soundsContainer == null) _soundsContainer = transform.Find("Sounds");
			return _soundsContainer;
		}
	}
	
	private Transform musicContainer {
		get {
			if (_musicContainer == null) _musicContainer = transform.Find("Music");
			return _musicContainer;
		}
	}
	
    private bool recieveUserLoaded;

    private static float DOUBLE_SOUND_DELTA = 0.1f; // minimum delay between two or more same sounds playing

    public static void preloadSounds() {
        foreach (string sound in soundsToPreload) {
            // Passes play as false, so each clip is only loaded and cached and nothing is heard,
            // whatever the volume argument.
            instance.StartCoroutine(instance.LoadAndPlayAudioSource(sound, 1f*(music_volume_multiplier*(UserDataStorage.MusicVal/100f)), false, null, false, false));
        }
    }

    private static string[] soundsToPreload = {
        "atk_arrow1",
        "atk_arrow2",
        "atk_beast",
        "atk_beast_2",
        "atk_beast_3",
        "atk_beast_4",
        "atk_dagger",
        "atk_explos",
        "atk_lightning",
        "atk_lightning_hit",
        "atk_mage",
        "atk_mage_2",
        "atk_mage_3",
        "atk_mage_4",
        "atk_mage_hit",
        "atk_poison",
        "atk_poison_2",
        "atk_poison_3",
        "atk_poison_hit",
        "atk_strike",
        "atk_strike_2",
        "atk_strike_3",
        "atk_sword",
        "atk_sword2",
        "atk_sword3",
        "fight_all_dead",
        "fight_boss",
        "fight_bossdeath",
        "fight_chest",
        "fight_death",
        "fight_def",
        "fight_drop",
        "fight_drop_ball",
        "fight_drop_lightning",
        "fight_energy",
        "fight_fly_chest",
        "fight_heal",
        "fight_light",
        "fight_light_bolt",
        "fight_rage",
        "fight_regen",
        "fight_ressurect",
        "fight_speed",
        "fight_win",
        "skl_blind",
        "skl_block",
        "skl_buff",
        "skl_change",
        "skl_cleave",
        "skl_crit",
        "skl_debuff",
        "skl_evade",
        "skl_heal",
        "skl_hypno",
        "skl_ignore",
        "skl_kill",
        "skl_pushback",
        "skl_reborn",
        "skl_return",
        "skl_stun",
        "skl_summon",
        "skl_transform",
        "skl_vampire",
        "int_target",
        "atk_arrow_2_hit",
        "atk_arrow_1_hit",
        "int_monster_select",
        "int_monster_place",
        "int_get_chest",
        "int_reward",
        "int_summon_fail"
    };

    public static void Play(string sound_name, bool isMusic = false, int distance = 1000, bool loop = false, float volume = 1,
				bool notSetAsMusic = false, Common.VoidDelegate OnSoundLoaded = null) {
        // проверяем, не было ли этого звука недавно
        if (timeDelay == null) timeDelay = new Dictionary<string, float>();
        // The window is per name. With a sound played at 5.00 s, a call at 5.05 s fails 5.00 + 0.1
        // > 5.05 and returns without updating the stamp, while a call at 5.12 s plays and moves
        // the stamp to 5.12.
        if (timeDelay.ContainsKey(sound_name)) {
            if (timeDelay[sound_name] + DOUBLE_SOUND_DELTA > Time.time) {
                // прошло мало времени, не запускаем, чтобы избежать задваивания в реплее например
                return;
            } else {
                // прошло много времени, воспроизводим
                timeDelay[sound_name] = Time.time;
            }
        } else { // если нет в списке, добавляем
            timeDelay.Add(sound_name, Time.time);
        }

        // curMusic and the unscaled volume are recorded before the user and setting checks below,
        // so a track blocked now can still be restarted later by resumeMusic.
        if (isMusic) {
            if (!notSetAsMusic) {
                curMusic = sound_name;
                cur_music_volume = volume;
            }
            // The requested volume is scaled by the multiplier and the slider, e.g. volume 1 with
            // SoundVal 80 gives 1 * 0.5 * 0.8 = 0.4 for an effect.
            volume *= music_volume_multiplier*(UserDataStorage.MusicVal/100f);
        } else {
            volume *= sound_volume_multiplier*(UserDataStorage.SoundVal/100f);
        }


        if (!UserDataStorage.User_Loaded) return;
        if (!UserDataStorage.Music && isMusic) return;
        if (!UserDataStorage.Sound && !isMusic) return;

        // Effects pass forceRestart as true so a repeat overlaps the one still sounding, while
        // music that is already playing is left alone.
        instance.StartCoroutine(instance.LoadAndPlayAudioSource(sound_name, volume, loop, OnSoundLoaded, !isMusic));
    }

    private IEnumerator LoadAndPlayAudioSource(string audio_name, float volume, bool loop, Common.VoidDelegate OnSoundLoaded = null,
                                               bool forceRestart = false, bool play = true) {
        // The Hashtable indexer yields null for a missing key, and Unity's equality makes a
        // destroyed source compare equal to null too, so both cases take the loading branch.
        AudioSource audio_source = (AudioSource)sounds[audio_name];


        if (audio_source == null) {
            GameObject audio_object = null;
            Object audio_obj = null;
			AudioClip audio_clip = (AudioClip)Resources.Load("Sounds/" + audio_name);
			if (audio_clip == null) {
                LoadAssetFromBundle loadAsset = LoadAssetFromBundle.GetNewLoadAssetFromBundle(this.gameObject);
                Debug.Log("load from assets " + audio_name);
                // Suspends this coroutine until the bundle download reports the object through the
                // lambda.
                yield return loadAsset.StartCoroutine(loadAsset.DownloadAndReturnBundle(audio_name, (value) => { audio_obj = value; }));
				audio_clip = (AudioClip)audio_obj;
			}

            audio_object = new GameObject("SOUND_" + audio_name);
            bool isMusic = audio_name.Contains("mus_");
            if (isMusic)
                audio_object.transform.parent = musicContainer;
            else
                audio_object.transform.parent = soundsContainer;
            audio_source = audio_object.AddComponent<AudioSource>();
            audio_source.clip = audio_clip;
            audio_source.playOnAwake = false;
            // Drops the stale entry left by a destroyed source before adding, since Hashtable.Add
            // throws on a duplicate key.
            if (sounds.ContainsKey(audio_name)) {
                sounds.Remove(audio_name);
            }
            sounds.Add(audio_name, audio_source);
        }

        if (play) {

            // Skips only when the source is playing and no restart is asked for.
            if (!(audio_source.isPlaying && !forceRestart)) {
                audio_source.loop = loop;
                audio_source.volume = volume;
                // PlayOneShot lets one-off sounds overlap on the same source; looping sounds use
                // Play.
                if (!audio_source.loop) audio_source.PlayOneShot(audio_source.clip);
                else audio_source.Play();
            }
            // Runs whenever play is true, even if the source was already playing and nothing was
            // restarted.
            if (OnSoundLoaded != null)
                OnSoundLoaded();
        }
    }

    private void Start() {
        // Covers UserLoaded having run before Start; together they start the menu music only if no
        // track was requested yet.
        if (recieveUserLoaded) if (curMusic == string.Empty) Play("mus_menu",	true, 1000, true);
    }

    public void UserLoaded() {
		if (!recieveUserLoaded) {
			recieveUserLoaded = true;
			if (curMusic == string.Empty) Play("mus_menu",	true, 1000, true);
        }
    }

    public static void ChangeTweenMusic(string sound_name) {
        // Requesting the current track does nothing, so no fade is started.
        if (sound_name == curMusic) return;
        string prevName = curMusic;
              
        Common.VoidDelegate new_music_start = () => {
            if (string.IsNullOrEmpty(sound_name)) return;
            // Runs after the new clip is loaded; the entry is present by then because
            // LoadAndPlayAudioSource adds it first.
            if (!sounds.ContainsKey(sound_name)) return;
            AudioSource cur_source = (AudioSource)sounds[sound_name];
            AudioSource prev_source = null;
            if (prevName != null && prevName != string.Empty) prev_source = (AudioSource)sounds[prevName];
            if (cur_source != null) {
                cur_source.volume = 0;
                // Fades in over 0.4 s to the slider level, e.g. MusicVal 50 gives 0.7 * 0.5 =
                // 0.35.
                HOTween.To(cur_source, 0.4f, new TweenParms().Prop("volume", music_volume_multiplier * (UserDataStorage.MusicVal / 100f)));
            }
            if (prev_source != null) {
                TweenDelegate.TweenCallback new_music_start_callback = () => {
                    Stop(prevName);
                    // Stop has already destroyed a music object, so this checks for null before
                    // destroying; the entry is then removed and unused clips are released.
                    if ((AudioSource)sounds[prevName] != null && ((AudioSource)sounds[prevName]).gameObject != null) Destroy(((AudioSource)sounds[prevName]).gameObject);
                    sounds.Remove(prevName);
                    Resources.UnloadUnusedAssets();
                };
                HOTween.To(prev_source, 0.4f, new TweenParms().Prop("volume", 0).OnComplete(new_music_start_callback));
            }
        };


        // Starts the new track silent and looping; the fades happen only if Play gets past its
        // checks and calls back.
        Play(sound_name, true, 1000, true, 0, false, new_music_start);
        // The fade ends at the full unscaled volume, so that is what resumeMusic should restore.
        if (curMusic == sound_name) cur_music_volume = 1f;
    }




    public static void Stop(string sound_name) {
        if (sound_name == null) return;
        if (sound_name == string.Empty) return;
        if (!sounds.ContainsKey(sound_name)) return;
        AudioSource audio_source = (AudioSource)sounds[sound_name];
        if (audio_source == null) {
            Debug.Log("Music source " + sound_name + " is NULL");
            return;
        }
        bool isMusic = sound_name.Contains("mus_");
        audio_source.Stop();
        // Music objects are destroyed, while effect sources stay cached for reuse.
        if (isMusic) Destroy(audio_source.gameObject);
    }

    public static void stopMusic() {
        if (curMusic != null && curMusic != string.Empty) Stop(curMusic);
    }

    public static void ChangePlaingValume() {
        if (!UserDataStorage.Music) return;
        if (curMusic == null) return;
        if (curMusic == string.Empty) return;
        if (!sounds.ContainsKey(curMusic)) return;
        AudioSource current_music_source = (AudioSource)sounds[curMusic];
        // Sets the slider level directly and ignores cur_music_volume.
        current_music_source.volume = music_volume_multiplier * (UserDataStorage.MusicVal / 100f);
    }

	/// <summary>
	/// Replays the recorded track looped; if it is still playing nothing changes, since music is
	/// not force-restarted.
	/// </summary>
	static public void resumeMusic(){
		if (!string.IsNullOrEmpty(curMusic))
			Play(curMusic, true,1000,true,cur_music_volume);
	}

    /// <summary>
    /// Last play time per sound name, created on the first call to Play.
    /// </summary>
    private static Dictionary<string, float> timeDelay;
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays sounds by their group name on pooled AudioSources under its own object: one-shot effects (optionally
/// delayed, at a position), looping effects and music with a fade. Effects go through channels (mixer group
/// names, "SFXMaster" by default) whose volume in dB scales every source on them; music goes through
/// mixerMusicMaster. A clip is only its name here, so a one-shot ends at the next frame (a clip of length 0).
/// </summary>
public class SoundFacade : MonoBehaviour
{
	private const string LOG_TAG = "[SoundFacade] ";

	private const string DEFAULT_SFX_CHANNEL = "SFXMaster";
	private const string MUSIC_CHANNEL = "MusicMaster";

	// More one-shots than this at once take over the oldest one's source.
	private const int MAX_ONE_SHOT_VOICES = 16;

	private static SoundFacade _instance;

	public static SoundFacade _pInstance { get { return _instance; } }
	public static bool _pExists { get { return _instance != null; } }

	// The music mixer group; SoundVolumeHandler sets "MusicMasterVolume" on its mixer.
	public AudioMixerGroup mixerMusicMaster;

	private class Voice
	{
		public AudioSource source;
		public string groupName;
		public string channel;
		public bool isOneShot;
		public bool isMusic;
		public float endTime;
		public float fadeLevel = 1f;
		public float fadeTarget = 1f;
		public float fadeSpeed;
	}

	private class PendingShot
	{
		public string groupName;
		public float playTime;
		public bool hasPosition;
		public Vector3 position;
		public Transform attachTo;
		public string channel;
	}

	private readonly List<Voice> _voices = new List<Voice>();
	private readonly List<PendingShot> _pendingShots = new List<PendingShot>();
	private readonly Dictionary<string, float> _channelVolumesDB = new Dictionary<string, float>();
	private Voice _currentMusic;

	private void Awake()
	{
		if (_instance != null)
		{
			Debug.LogError(LOG_TAG + "Instance already exists");
			Destroy(gameObject);
			return;
		}

		_instance = this;

		if (mixerMusicMaster == null)
		{
			mixerMusicMaster = new AudioMixerGroup { name = MUSIC_CHANNEL };
		}
		if (mixerMusicMaster.audioMixer == null)
		{
			mixerMusicMaster.audioMixer = new AudioMixer { name = "Master" };
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		float now = Time.unscaledTime;

		for (int i = 0; i < _pendingShots.Count; i++)
		{
			PendingShot shot = _pendingShots[i];
			if (shot.playTime <= now)
			{
				_pendingShots.RemoveAt(i--);
				StartOneShot(shot);
			}
		}

		for (int i = 0; i < _voices.Count; i++)
		{
			Voice voice = _voices[i];
			if (voice.source == null)
			{
				_voices.RemoveAt(i--);
				continue;
			}
			if (!voice.source.isPlaying) { continue; }

			if (voice.isOneShot && voice.endTime < now)
			{
				voice.source.Stop();
			}
			else if (voice.isMusic && voice.fadeLevel != voice.fadeTarget)
			{
				voice.fadeLevel = voice.fadeSpeed <= 0f ? voice.fadeTarget : Mathf.MoveTowards(voice.fadeLevel, voice.fadeTarget, voice.fadeSpeed * Time.unscaledDeltaTime);
				if (voice.fadeLevel <= 0f && voice.fadeTarget <= 0f) { voice.source.Stop(); }
				ApplyVolume(voice);
			}
		}
	}

	//
	// ONE-SHOT EFFECTS
	//

	public AudioSource PlayOneShotSFX(string soundGroup, float delay = 0f, Transform attachTo = null, AudioMixerGroup mixerGroup = null, string spawnBehaviourName = null)
	{
		return QueueOneShot(soundGroup, delay, false, Vector3.zero, attachTo, mixerGroup);
	}

	public AudioSource PlayOneShotSFX(string soundGroup, Vector3 position, float delay = 0f, Transform attachTo = null, AudioMixerGroup mixerGroup = null, string spawnBehaviourName = null)
	{
		return QueueOneShot(soundGroup, delay, true, position, attachTo, mixerGroup);
	}

	// Every spawn behaviour here is a plain pooled source, so spawnBehaviourName does not change how a sound plays.
	// A delayed sound has no source yet and returns null.
	private AudioSource QueueOneShot(string soundGroup, float delay, bool hasPosition, Vector3 position, Transform attachTo, AudioMixerGroup mixerGroup)
	{
		if (string.IsNullOrEmpty(soundGroup)) { return null; }

		PendingShot shot = new PendingShot
		{
			groupName = soundGroup,
			playTime = Time.unscaledTime + Mathf.Max(0f, delay),
			hasPosition = hasPosition,
			position = position,
			attachTo = attachTo,
			channel = mixerGroup != null && !string.IsNullOrEmpty(mixerGroup.name) ? mixerGroup.name : DEFAULT_SFX_CHANNEL
		};

		if (delay > 0f)
		{
			_pendingShots.Add(shot);
			return null;
		}

		return StartOneShot(shot);
	}

	private AudioSource StartOneShot(PendingShot shot)
	{
		Voice voice = GetFreeVoice(true);
		voice.isOneShot = true;
		voice.endTime = Time.unscaledTime;

		if (shot.hasPosition) { voice.source.transform.position = shot.position; }
		else if (shot.attachTo != null) { voice.source.transform.position = shot.attachTo.position; }
		else { voice.source.transform.localPosition = Vector3.zero; }

		return StartVoice(voice, shot.groupName, shot.channel, false);
	}

	//
	// LOOPING EFFECTS
	//

	public AudioSource PlayLoopingSFX(string soundGroup)
	{
		if (string.IsNullOrEmpty(soundGroup)) { return null; }

		Voice voice = GetFreeVoice(false);
		voice.isOneShot = false;
		voice.source.transform.localPosition = Vector3.zero;
		return StartVoice(voice, soundGroup, DEFAULT_SFX_CHANNEL, true);
	}

	public void StopAllLoopingAudioByGroupName(string soundGroup)
	{
		foreach (Voice voice in _voices)
		{
			if (voice.source != null && !voice.isOneShot && !voice.isMusic && voice.groupName == soundGroup)
			{
				voice.source.Stop();
			}
		}
	}

	public void StopLoopingAudioByAudioSource(AudioSource source)
	{
		if (source == null) { return; }

		foreach (Voice voice in _voices)
		{
			if (voice.source == source && !voice.isOneShot && !voice.isMusic)
			{
				voice.source.Stop();
			}
		}
	}

	//
	// MUSIC
	//

	// The playing track fades out and the new one fades in, each over fadeTime seconds (at once when 0).
	public void PlayMusic(string track, float fadeTime)
	{
		if (string.IsNullOrEmpty(track)) { return; }
		if (_currentMusic != null && _currentMusic.source != null && _currentMusic.source.isPlaying && _currentMusic.groupName == track && _currentMusic.fadeTarget > 0f)
		{
			return;
		}

		float fadeSpeed = fadeTime > 0f ? 1f / fadeTime : 0f;

		if (_currentMusic != null && _currentMusic.source != null && _currentMusic.source.isPlaying)
		{
			_currentMusic.fadeTarget = 0f;
			_currentMusic.fadeSpeed = fadeSpeed;
			if (fadeSpeed <= 0f) { _currentMusic.source.Stop(); }
		}

		Voice voice = GetFreeVoice(false);
		voice.isOneShot = false;
		voice.isMusic = true;
		voice.fadeLevel = fadeSpeed > 0f ? 0f : 1f;
		voice.fadeTarget = 1f;
		voice.fadeSpeed = fadeSpeed;
		StartVoice(voice, track, MUSIC_CHANNEL, true);
		_currentMusic = voice;
	}

	//
	// VOLUME
	//

	// The channel's volume in dB (0 is full, -80 is silent) applies to every effect on it, now and later.
	public void SetSFXChannelVolumeDB(string channel, float volumeDB)
	{
		if (string.IsNullOrEmpty(channel)) { return; }

		_channelVolumesDB[channel] = volumeDB;

		foreach (Voice voice in _voices)
		{
			if (voice.source != null && voice.channel == channel)
			{
				ApplyVolume(voice);
			}
		}
	}

	//
	// HELPERS
	//

	private AudioSource StartVoice(Voice voice, string groupName, string channel, bool loop)
	{
		voice.groupName = groupName;
		voice.channel = channel;
		voice.source.clipName = groupName;
		voice.source.loop = loop;
		voice.source.gameObject.name = (voice.isMusic ? "Music_" : "SFX_") + groupName;
		ApplyVolume(voice);
		voice.source.Play();
		return voice.source;
	}

	private void ApplyVolume(Voice voice)
	{
		float volume = voice.isMusic ? voice.fadeLevel : 1f;

		float volumeDB;
		if (!voice.isMusic && _channelVolumesDB.TryGetValue(voice.channel, out volumeDB))
		{
			volume *= Mathf.Clamp01(Mathf.Pow(10f, volumeDB / 20f));
		}

		voice.source.volume = volume;
	}

	private Voice GetFreeVoice(bool isOneShot)
	{
		_voices.RemoveAll(v => v.source == null);

		Voice voice = _voices.Find(v => !v.source.isPlaying && (_currentMusic != v));
		if (voice == null && isOneShot && _voices.FindAll(v => v.isOneShot && v.source.isPlaying).Count >= MAX_ONE_SHOT_VOICES)
		{
			voice = _voices.Find(v => v.isOneShot && v.source.isPlaying);
			voice.source.Stop();
		}

		if (voice == null)
		{
			GameObject voiceObject = new GameObject("SFX");
			voiceObject.transform.SetParent(transform, false);
			voice = new Voice { source = voiceObject.AddComponent<AudioSource>() };
			_voices.Add(voice);
		}
		else
		{
			// A stolen voice goes to the end, so the next one taken is the oldest.
			_voices.Remove(voice);
			_voices.Add(voice);
		}

		voice.isMusic = false;
		voice.fadeLevel = voice.fadeTarget = 1f;
		voice.fadeSpeed = 0f;
		return voice;
	}
}

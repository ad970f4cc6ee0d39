using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Sound effects and one music track, from the clips in Resources "Sound/<name>", played on
// AudioSource components of this object.
public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
	const int MaxEffectSources = 8;

	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	List<AudioSource> effectSources = new List<AudioSource>();
	int nextEffectSource;
	AudioSource musicSource;
	string musicName;

	// An effect at the given volume; nothing sounds at volume 0 (sound effects off).
	public void Play(string name, float volume)
	{
		Play(name, volume, 1f, false);
	}

	public void Play(string name, float volume, float pitch, bool loop)
	{
		if (volume <= 0f)
			return;
		AudioClip clip = GetClip(name);
		if (clip == null)
			return;
		AudioSource source = GetEffectSource();
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.loop = loop;
		source.Play();
	}

	// Starts the music track `name` (after `delay` seconds); the same track already playing goes on
	// unless keepIfPlaying is false.
	public void PlayBGM(string name, float volume = 1f, int delay = 0, bool loop = true, bool keepIfPlaying = true)
	{
		if (musicSource == null)
			musicSource = gameObject.AddComponent<AudioSource>();
		if (keepIfPlaying && musicName == name && musicSource.isPlaying)
		{
			musicSource.volume = volume;
			return;
		}
		AudioClip clip = GetClip(name);
		musicSource.Stop();
		musicName = null;
		if (clip == null)
			return;
		musicName = name;
		musicSource.clip = clip;
		musicSource.volume = volume;
		musicSource.loop = loop;
		if (delay > 0)
			StartCoroutine(PlayMusicLater(name, delay));
		else
			musicSource.Play();
	}

	public void StopBGM()
	{
		musicName = null;
		if (musicSource != null)
			musicSource.Stop();
	}

	IEnumerator PlayMusicLater(string name, int delay)
	{
		yield return new WaitForSeconds(delay);
		if (musicName == name)
			musicSource.Play();
	}

	AudioClip GetClip(string name)
	{
		AudioClip clip;
		if (!clips.TryGetValue(name, out clip))
		{
			clip = Resources.Load("Sound/" + name) as AudioClip;
			if (clip == null)
				Debug.LogWarning("SoundManager: no clip Sound/" + name);
			clips[name] = clip;
		}
		return clip;
	}

	// A source that is not playing, or a new one, or (at the limit) the oldest in turn.
	AudioSource GetEffectSource()
	{
		foreach (AudioSource s in effectSources)
			if (!s.isPlaying)
				return s;
		if (effectSources.Count < MaxEffectSources)
		{
			AudioSource s = gameObject.AddComponent<AudioSource>();
			effectSources.Add(s);
			return s;
		}
		nextEffectSource = (nextEffectSource + 1) % effectSources.Count;
		return effectSources[nextEffectSource];
	}
}

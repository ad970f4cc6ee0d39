using System.Collections.Generic;
using UnityEngine;

// Sound effects and one music track, from the clips in Resources "Sound/<name>", played on
// AudioSource components of this object.
public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	AudioSource effectSource;
	AudioSource musicSource;
	string musicName;

	// An effect at the given volume; nothing sounds at volume 0 (sound effects off).
	public void Play(string name, float volume)
	{
		Play(name, volume, 1f, false);
	}

	// pitch and loop are unused: every caller passes 1 and false.
	public void Play(string name, float volume, float pitch, bool loop)
	{
		if (volume <= 0f)
			return;
		AudioClip clip = GetClip(name);
		if (clip == null)
			return;
		if (effectSource == null)
			effectSource = gameObject.AddComponent<AudioSource>();
		effectSource.clip = clip;
		effectSource.volume = volume;
		effectSource.Play();
	}

	// Starts the music track `name`; the same track already playing goes on.
	// delay and keepIfPlaying are unused: every caller passes 0 and true.
	public void PlayBGM(string name, float volume = 1f, int delay = 0, bool loop = true, bool keepIfPlaying = true)
	{
		if (musicSource == null)
			musicSource = gameObject.AddComponent<AudioSource>();
		if (musicName == name && musicSource.isPlaying)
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
		musicSource.Play();
	}

	public void StopBGM()
	{
		musicName = null;
		if (musicSource != null)
			musicSource.Stop();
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
}

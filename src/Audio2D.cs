using UnityEngine;
using System.Collections;

/// <summary>
/// All state is static and built the first time any member is touched; the GameObject survives
/// scene loads.
/// </summary>
internal class Audio2D : MonoBehaviour
{
	const float C_DEFAULT_FADE_DURATION = 0.2f;
	const int C_CUSTOM_CHANNELS = 4;
	
	static Audio2D instance;
	static AudioListener listener;
	static AudioSource oneShotChannel;
	static AudioSource[] customSoundChannels;
	static AudioSource musicChannel;
	
	static float soundVolume = 1;
	static float musicVolume = 1;
	
	static bool initialized = false;
	
	static Audio2D()
	{
		if(initialized)
		{
			Debug.LogError("Audio2D system already initialized!");	
			return;
		}
		
		// Creates its own listener, so scenes should not add a second active one.
		GameObject audioGameObject = new GameObject("Audio2D System");
		
		listener = (AudioListener)audioGameObject.AddComponent(typeof(AudioListener));
		
		audioGameObject.AddComponent(typeof(Audio2D));
		
		listener.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
		
		customSoundChannels = new AudioSource[C_CUSTOM_CHANNELS];
		
		for(int i = 0; i < C_CUSTOM_CHANNELS; i++)
		{
			GameObject source = new GameObject("Audio2D Channel " + i);
			source.transform.parent = audioGameObject.transform;
			customSoundChannels[i] = (AudioSource)source.AddComponent(typeof(AudioSource));
			// Doppler, pan level and spread at 0 make each channel play flat 2D regardless of
			// position.
			customSoundChannels[i].dopplerLevel = 0;
			customSoundChannels[i].panLevel = 0;
			customSoundChannels[i].spread = 0;
			// Custom channels get a lower number than the one-shot and music channels, so they
			// take precedence when voices run short.
			customSoundChannels[i].priority = 100;
		}
		
		GameObject oneShot = new GameObject("Audio2D OneShots");
		oneShot.transform.parent = audioGameObject.transform;
		oneShotChannel = (AudioSource)oneShot.AddComponent(typeof(AudioSource));
		oneShotChannel.dopplerLevel = 0;
		oneShotChannel.panLevel = 0;
		oneShotChannel.spread = 0;
		oneShotChannel.priority = 256;
		
		GameObject music = new GameObject("Audio2D Music");
		music.transform.parent = audioGameObject.transform;
		musicChannel = (AudioSource)music.AddComponent(typeof(AudioSource));
		musicChannel.dopplerLevel = 0;
		musicChannel.panLevel = 0;
		musicChannel.spread = 0;
		musicChannel.priority = 256;
		
		DontDestroyOnLoad(audioGameObject);
		
		// The stored instance runs the fade and resume coroutines; AddComponent on a MonoBehaviour
		// already added one copy above, so two components exist.
		instance = (Audio2D)audioGameObject .AddComponent( typeof(Audio2D));
		initialized = true;
	}
	public static float SoundVolume
	{
		get { return soundVolume; }
		// Sets each channel to the raw setting, overwriting any per-call volume from PlaySound.
		set { 
			soundVolume = value;
			oneShotChannel.volume = soundVolume;
			for(int i = 0; i < C_CUSTOM_CHANNELS; i++)
			{
				customSoundChannels[i].volume = soundVolume;	
			}
		}
	}
	
	public static float MusicVolume
	{
		get { return musicVolume; }
		set { 
			musicVolume = musicChannel.volume = value; 
		}
	}
	
	/// <summary>
	/// Returns null once all four custom channels are busy; callers must handle that.
	/// </summary>
	private static AudioSource GetFreeChannel()
	{
		for(int i = 0; i < C_CUSTOM_CHANNELS; i++)
		{
			if(!customSoundChannels[i].isPlaying)
			{
				return customSoundChannels[i];	
			}
		}
		return null;
	}
	
	public static void PlaySound(AudioClip clip)
	{
		Audio2D.PlaySound(clip, 1);		
	}
	
	/// <summary>
	/// One-shots share one source, so any number may overlap and none can be stopped on its own.
	/// </summary>
	public static void PlaySound(AudioClip clip, float volume)
	{
		oneShotChannel.PlayOneShot(clip, volume);		
	}
	/// <summary>
	/// Plays a sound byte. 
	/// </summary>
	/// <returns>The <see cref="AudioSource"/> played by this function, null if none was available.</returns>
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch, bool loop)
	{
		// Muted or silent calls return null without taking a channel, same as when none is free.
		if(soundVolume == 0 || volume == 0)
			return null;
		AudioSource source = GetFreeChannel();
		
		if(source != null)
		{
			source.volume = volume * soundVolume;
			source.pitch = pitch;
			source.clip = clip;
			source.loop = loop;
			source.Play();
		}
		else
		{				
			Debug.LogError("Could not play sound. There are no free channels!");
		}
		return source;
	}
	
	public static void StopSounds()
	{
		for(int i = 0; i < C_CUSTOM_CHANNELS; i++)
		{
			if(customSoundChannels[i].isPlaying)
			{
				customSoundChannels[i].Stop();	
			}
		}
	}
	
	/// <summary>
	/// Plays the specified audio clip as music, overwriting whatever
	/// music was playing before. Pass null to clip to stop playing
	/// the music.
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="volume">Volume.</param>
	/// <param name="pitch">Pitch.</param>
	public static void PlayMusic(AudioClip clip, float volume, float pitch)
	{
		if(musicChannel.isPlaying)
			musicChannel.Stop();
		
		if(clip != null)
		{
			// Per-call volume is scaled by the music setting; 0.5 with a setting of 0.8 plays at
			// 0.4.
			musicChannel.volume = volume * musicVolume;
			musicChannel.pitch = pitch;
			musicChannel.clip = clip;
			musicChannel.Play();
			musicChannel.loop = true;
			Debug.Log("Audio2D.PlayMusic");
		}
	}
	
	/// <summary>
	/// Resumes the music. Both Audio2D components resume it after a pause, and a second Play
	/// would restart it.
	/// </summary>
	public static void ResumeMusic()
	{
		if(!musicChannel.isPlaying)
		{
			musicChannel.Play();
		}
	}
	
	/// <summary>
	/// Pauses the music.
	/// </summary>
	public static void PauseMusic()
	{
		if(musicChannel.isPlaying)
		{
			musicChannel.Pause();
		}
	}
	
	/// <summary>
	/// Stops the music immediately.
	/// </summary>
	public static void StopMusic()
	{
		if(musicChannel.isPlaying)
		{
			musicChannel.Stop();
		}
	}
	
	/// <summary>
	/// Stops all sounds and all music immediately.
	/// </summary>
	public static void StopAll()
	{
		StopMusic();
		StopSounds();
	}
	
	
	/// <summary>
	/// Resuming waits two seconds; restarting the coroutine keeps quick pause/resume toggles from
	/// stacking.
	/// </summary>
	void  OnApplicationPause ( bool paused  )
	{
		if (paused) 
		{
			PauseMusic();
		}
		else
		{
			StopCoroutine("DelayedResumeMusicRoutine");
			StartCoroutine("DelayedResumeMusicRoutine");
		}
	}
	
	private IEnumerator DelayedResumeMusicRoutine()
	{
		yield return new WaitForSeconds(2);
		ResumeMusic();
	}
	
	
	/// <summary>
	/// Fades an AudioSource over time, and stops.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>	
	public static void FadeStop(AudioSource source)
	{
		FadeStop(source, C_DEFAULT_FADE_DURATION);
	}
	
	/// <summary>
	/// Fades an AudioSource over time, and stops.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>
	/// <param name="duration">The duration of the fade.</param>
	public static void FadeStop(AudioSource source, float duration)
	{
		instance.StartCoroutine(FadeStopRoutine(source, duration));		
	}
	
	private static IEnumerator FadeStopRoutine(AudioSource source, float duration)
	{
		float lastStepTime = Time.realtimeSinceStartup;
		
		// The variable now holds a rate in volume per second, e.g. volume 1 over 0.2 s gives 5 per
		// second.
		duration = source.volume / duration;
		
		while(source.volume > 0)
		{
			// A source stopped elsewhere ends the loop early and is then stopped or paused anyway.
			if(!source.isPlaying)
				break;
			// Each step takes off the time since the previous step at the fade's rate.
			source.volume = Mathf.Max(0, source.volume - (Time.realtimeSinceStartup - lastStepTime) * duration);
			lastStepTime = Time.realtimeSinceStartup;
			yield return 0;
		}
		
		source.Stop();
	}
	
	/// <summary>
	/// Fades an AudioSource over time, and pauses.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>	
	public static void FadePause(AudioSource source)
	{
		FadePause(source, C_DEFAULT_FADE_DURATION);
	}
	
	/// <summary>
	/// Fades an AudioSource over time, and pause.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>
	/// <param name="duration">The duration of the fade.</param>
	public static void FadePause(AudioSource source, float duration)
	{
		instance.StartCoroutine(FadePauseRoutine(source, duration));		
	}
	
	private static IEnumerator FadePauseRoutine(AudioSource source, float duration)
	{
		float lastStepTime = Time.realtimeSinceStartup;
		
		duration = source.volume / duration;
		
		while(source.volume > 0)
		{
			if(!source.isPlaying)
				break;
			source.volume = Mathf.Max(0, source.volume - (Time.realtimeSinceStartup - lastStepTime) * duration);
			lastStepTime = Time.realtimeSinceStartup;
			yield return 0;
		}
		
		source.Pause();
	}
	
	/// <summary>
	/// Fades in an AudioSource over time, and starts playing.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>	
	/// <param name="volume">The target volume.</param>
	public static void FadeResume(AudioSource source, float volume)
	{
		FadeResume(source, volume, C_DEFAULT_FADE_DURATION);
	}
	
	/// <summary>
	/// Fades an AudioSource over time, and resume.
	/// </summary>
	/// <param name="source">The AudioSource to fade.</param>
	/// <param name="duration">The duration of the fade.</param>
	public static void FadeResume(AudioSource source, float volume, float duration)
	{
		instance.StartCoroutine(FadeResumeRoutine(source, duration, volume));		
	}
	
	private static IEnumerator FadeResumeRoutine(AudioSource source, float duration, float desiredVolume)
	{
		float lastStepTime = Time.realtimeSinceStartup;
		
		// The rate is computed from the target volume, not the current one, and playback starts
		// before the first increase.
		duration = desiredVolume / duration;

		source.Play();
		
		while(source.volume < desiredVolume)
		{
			if(!source.isPlaying)
				break;
			source.volume = Mathf.Min(desiredVolume, source.volume + (Time.realtimeSinceStartup - lastStepTime) * duration);
			lastStepTime = Time.realtimeSinceStartup;
			yield return 0;
		}
	}
}

/*
 * Single-instance controller for background music and mixer volumes. Music plays either by name
 * from the Resources Music folder or by drawing from randomMusics without repeats until the pool
 * is used up. Update starts the next random clip near the end of the current one, but only after
 * something has been played by name and while random music is not stopped, as during the quiz.
 * Each mixer is muted by setting its "volume" parameter to -80 and restored with 0, and muteInQuiz
 * keeps the music mixer silent against ordinary unmute calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour
{
	public static MusicManager Instance { get; private set; }
	public AudioMixer musicMixer;
	public AudioMixer effectMixer;
	public AudioMixer tutorialMixer;
	[SerializeField]
	private AudioSource backgroundMusic;
	[SerializeField]
	private AudioClip[] randomMusics;

	private AudioClip ressourceAudioClip;
	private List<AudioClip> copyRandomMusics;

	private bool startPLaying;
	private bool muteInQuiz = false;
	private bool stopRandomMusic;
	private int randomNumber;


	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			// Destroy(this) removes only this duplicate component, not its GameObject.
			Destroy(this);
			return;
		}
		Instance = this;
	}

	private void Update()
	{
		// startPLaying is set by the first PlayMusicByName; the -1 switches tracks once the clip
		// is within one second of its end.
		if (!stopRandomMusic && startPLaying && backgroundMusic.time >= backgroundMusic.clip.length - 1)

		{
			PlayRandomMusic();
		}
	}

	public void PlayMusicByName(string name)
	{
		ressourceAudioClip = Resources.Load<AudioClip>("Music/" + name);
		backgroundMusic.Stop();
		// The mixer group is found by the track's name; indexing [0] needs at least one matching
		// group.
		backgroundMusic.outputAudioMixerGroup = musicMixer.FindMatchingGroups(name)[0];
		backgroundMusic.clip = ressourceAudioClip;
		backgroundMusic.Play();
		startPLaying = true;
		Debug.Log("Starts playing : " + name);
	}

	public void PlayRandomMusic()
	{
		GenerateRandomNumber();
		backgroundMusic.Stop();
		backgroundMusic.outputAudioMixerGroup = musicMixer.FindMatchingGroups(copyRandomMusics[randomNumber].name)[0];
		backgroundMusic.clip = copyRandomMusics[randomNumber];
		backgroundMusic.Play();
		// Removing the played clip means each clip plays once before GenerateRandomNumber refills
		// the list.
		copyRandomMusics.RemoveAt(randomNumber);
		// Releases the clip last loaded by name once random music takes over.
		Resources.UnloadAsset(ressourceAudioClip);
		Debug.Log("Starts playing random music : " + randomNumber);
	}

	private void GenerateRandomNumber()
	{
		// The copy refills when it runs empty: with 3 clips, the fourth draw starts a fresh round.
		if (copyRandomMusics == null || copyRandomMusics.Count == 0)
		{
			copyRandomMusics = new List<AudioClip>(randomMusics);
		}
		randomNumber = Random.Range(0, copyRandomMusics.Count);
	}


	public void PlaySoundMuteMusic(AudioSource audioSource)
	{
		StartCoroutine(DoPlaySoundMuteMusic(audioSource));
	}

	private IEnumerator DoPlaySoundMuteMusic(AudioSource audioSource)
	{
		audioSource.Play();
		MuteMusicMixer();
		// If the source's object is deactivated, stopping it ends the loop so the music is still
		// unmuted.
		while (audioSource.isPlaying)
		{
			if (!audioSource.gameObject.activeInHierarchy)
			{
				audioSource.Stop();
			}
			yield return null;
		}
		UnmuteMusicMixer();
		yield return null;
	}

	public void JoinQuizMusic()
	{
		PlayMusicByName("Quiz");
		SetStopRandomMusic(true);
	}

	public void LeaveQuizMusic(string localisationMusic)
	{
		PlayMusicByName(localisationMusic);
		SetStopRandomMusic(false);
		// Clearing muteInQuiz here lets the unmute inside this call take effect.
		UnmuteDuringQuiz();
	}

	public void MuteDuringQuiz()
	{
		muteInQuiz = true;
		MuteMusicMixer();
	}

	public void UnmuteDuringQuiz()
	{
		muteInQuiz = false;
		UnmuteMusicMixer();
	}

	public void MuteMusicMixer()
	{
		musicMixer.SetFloat("volume", -80);
	}

	public void UnmuteMusicMixer()
	{
		// While muteInQuiz is set, this does nothing, so a sound ending in DoPlaySoundMuteMusic
		// cannot restore music that the quiz muted.
		if (!muteInQuiz)
			musicMixer.SetFloat("volume", 0);
	}

	public void MuteEffectMixer()
	{
		effectMixer.SetFloat("volume", -80);
	}

	public void UnmuteEffectMixer()
	{
		effectMixer.SetFloat("volume", 0);
	}

	public void MuteTutorialMixer()
	{
		tutorialMixer.SetFloat("volume", -80);
	}

	public void UnmuteTutorialMixer()
	{
		tutorialMixer.SetFloat("volume", 0);
	}

	public void SetMuteInQuiz(bool mute)
	{
		muteInQuiz = mute;
	}

	public void SetStopRandomMusic(bool stop)
	{
		stopRandomMusic = stop;
	}
}

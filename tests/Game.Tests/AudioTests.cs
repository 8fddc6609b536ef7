/*
 * Checks how saved volumes, music choice and muting reach AudioSources. Each source carries a
 * CustomAudioSource given an Effect, Voice or Music strategy. AudioManager keeps the three volumes
 * under their PlayerPrefs keys and passes changes to the sources of the matching kind.
 * MusicManager picks clips and mixer groups by name and mutes a mixer through its "volume"
 * parameter. Each test builds a root, activates it and runs frames with EngineHost before
 * checking.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioTests
{
    public AudioTests()
    {
        // xUnit creates a new instance for every test, so the reset runs before each one.
        Scene.Reset();
    }

    /// <summary>A strategy asset (the strategies are internal to the game).</summary>
    private static AudioStrategy Strategy(string kind) =>
        (AudioStrategy)Activator.CreateInstance(typeof(AudioStrategy).Assembly.GetType("Assets.Scripts.Audio." + kind + "AudioStrategy"), true);

    /// <summary>
    /// Each source is an AudioSource plus a CustomAudioSource holding the given strategy.
    /// </summary>
    private static AudioSource Source(GameObject root, string name, AudioStrategy strategy)
    {
        GameObject go = Scene.Child(root, name);
        AudioSource source = go.AddComponent<AudioSource>();
        Scene.Set(go.AddComponent<CustomAudioSource>(), "audioStrategy", strategy);
        return source;
    }

    /// <summary>
    /// Adds groups with the given names to the mixer's group list. The tests expect music to be
    /// routed to the group named like its clip.
    /// </summary>
    private static AudioMixer Mixer(params string[] groups)
    {
        var mixer = new AudioMixer();
        foreach (string g in groups) Scene.Get<List<AudioMixerGroup>>(mixer, "groups").Add(new AudioMixerGroup { name = g });
        return mixer;
    }

    /// <summary>
    /// Returns NaN when the mixer has no readable "volume" parameter, so an unset mixer never
    /// equals -80 or 0.
    /// </summary>
    private static float Volume(AudioMixer mixer) => mixer.GetFloat("volume", out float v) ? v : float.NaN;

    [Fact]
    public void SavedVolumesReachEverySourceOfTheirKindMusicPlaysByNameAndMKeyMutes()
    {
        // These are saved before the scene starts, so the new sources must pick them up. No voice
        // volume is saved.
        PlayerPrefs.SetFloat(AudioManager.EFFECT_VOLUM_KEY, 0.2f);
        PlayerPrefs.SetFloat(AudioManager.MUSIC_VOLUM_KEY, 0.3f);
        GameObject root = Scene.Root("Menu");
        var audio = Scene.Child<AudioManager>(root, "AudioManager");
        // Click and Pop share one Effect strategy instance.
        AudioStrategy effect = Strategy("Effect");
        AudioSource click = Source(root, "Click", effect);
        AudioSource pop = Source(root, "Pop", effect);
        AudioSource voice = Source(root, "Voice", Strategy("Voice"));
        AudioSource background = Source(root, "Music", Strategy("Music"));
        background.loop = true;
        var music = Scene.Child<MusicManager>(root, "MusicManager");
        music.musicMixer = Mixer("Maison");
        music.effectMixer = Mixer();
        music.tutorialMixer = Mixer();
        Scene.Set(music, "backgroundMusic", background);
        Scene.Child(root, "Muter").AddComponent<AudioMuter>();
        root.SetActive(true);

        // Waits for the first source to get its volume. Voice, with nothing saved, is expected at
        // 0.5.
        Assert.True(EngineHost.RunUntil(() => click.volume == 0.2f, 1f));
        Assert.Equal(0.2f, pop.volume);
        Assert.Equal(0.5f, voice.volume);
        Assert.Equal(0.3f, background.volume);

        // The settings screen sets a volume and saves them all.
        audio.EffectVolume = 0.8f;
        audio.saveAll();
        // The new effect volume reaches both effect sources, music keeps 0.3, and saveAll writes
        // 0.8 under the effect key.
        Assert.Equal(0.8f, click.volume);
        Assert.Equal(0.8f, pop.volume);
        Assert.Equal(0.3f, background.volume);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat(AudioManager.EFFECT_VOLUM_KEY));

        // The clip and the mixer group are both named after the requested track.
        music.PlayMusicByName("Maison");
        Assert.Equal("Maison", background.clip.name);
        Assert.Equal("Maison", background.outputAudioMixerGroup.name);
        // The clip really plays: more than half a second of it passes within one second of frames.
        Assert.True(EngineHost.RunUntil(() => background.time > 0.5f, 1f));
        Assert.True(background.isPlaying);
        music.MuteMusicMixer();
        // A muted mixer sits at -80 and an unmuted one at 0 on its volume parameter.
        Assert.Equal(-80f, Volume(music.musicMixer));
        music.UnmuteMusicMixer();
        Assert.Equal(0f, Volume(music.musicMixer));
        music.MuteEffectMixer();
        music.MuteTutorialMixer();
        Assert.Equal(-80f, Volume(music.effectMixer));
        Assert.Equal(-80f, Volume(music.tutorialMixer));

        // M mutes the looping music and stops the other sounds; M again gives the music back.
        click.clip = AudioClip.Create("click", 44100, 1, 44100, false);
        // A one-second clip (44100 samples at 44100 Hz), so the click is still playing when M is
        // pressed.
        click.Play();
        EngineHost.PressKey(KeyCode.M);
        EngineHost.Step();
        Assert.True(background.mute);
        Assert.False(click.isPlaying);
        // One frame passes without a press before M is pressed a second time.
        EngineHost.Step();
        EngineHost.PressKey(KeyCode.M);
        EngineHost.Step();
        Assert.False(background.mute);
    }

    [Fact]
    public void EachVolumeKeepsItsOwnKeyRefusesOutOfRangeAndDestroyedSourcesStopListening()
    {
        GameObject root = Scene.Root("Menu");
        var audio = Scene.Child<AudioManager>(root, "AudioManager");
        AudioStrategy effect = Strategy("Effect");
        Source(root, "Click", effect);
        AudioSource pop = Source(root, "Pop", effect);
        root.SetActive(true);
        EngineHost.Step();

        // Nothing is saved yet, so all three volumes start at 0.5.
        Assert.Equal(0.5f, audio.EffectVolume);
        Assert.Equal(0.5f, audio.MusicVolume);
        Assert.Equal(0.5f, audio.VoiceVolume);
        audio.EffectVolume = 0.1f;
        audio.MusicVolume = 0.6f;
        audio.VoiceVolume = 0.9f;
        // 1.5 and -0.1 lie outside 0 to 1 and are refused, so the saved music and voice volumes
        // stay at 0.6 and 0.9.
        audio.MusicVolume = 1.5f;
        audio.VoiceVolume = -0.1f;
        audio.saveAll();
        Assert.Equal(0.1f, PlayerPrefs.GetFloat(AudioManager.EFFECT_VOLUM_KEY));
        Assert.Equal(0.6f, PlayerPrefs.GetFloat(AudioManager.MUSIC_VOLUM_KEY));
        Assert.Equal(0.9f, PlayerPrefs.GetFloat(AudioManager.VOICE_VOLUM_KEY));

        // Once Pop is destroyed, only one handler, Click's, remains on the effect volume event.
        UnityEngine.Object.Destroy(pop.gameObject);
        EngineHost.Step();
        Assert.Single(Scene.Get<AudioManager.OnVolumeChanged>(audio, "effectVolumeChanged").GetInvocationList());

        // A second AudioManager under a new root reads back the values saved above.
        GameObject next = Scene.Root("Next");
        var reloaded = Scene.Child<AudioManager>(next, "AudioManager");
        next.SetActive(true);
        Assert.Equal(0.1f, reloaded.EffectVolume);
        Assert.Equal(0.6f, reloaded.MusicVolume);
        Assert.Equal(0.9f, reloaded.VoiceVolume);
    }

    [Fact]
    public void QuizKeepsMusicMutedAndTheNextRandomTrackFollowsTheEnd()
    {
        GameObject root = Scene.Root("Quiz");
        var background = Scene.Child<AudioSource>(root, "Music");
        var music = Scene.Child<MusicManager>(root, "MusicManager");
        // The mixer groups are named after the tracks the quiz flow picks.
        music.musicMixer = Mixer("Quiz", "Ecole", "Random");
        Scene.Set(music, "backgroundMusic", background);
        // One random track of 10 seconds (441000 samples at 44100 Hz).
        Scene.Set(music, "randomMusics", new[] { AudioClip.Create("Random", 441000, 1, 44100, false) });
        root.SetActive(true);

        // During the quiz the music mixer stays at -80 even after UnmuteMusicMixer, and the quiz
        // clip is not replaced within four seconds.
        music.JoinQuizMusic();
        music.MuteDuringQuiz();
        music.UnmuteMusicMixer();
        Assert.Equal("Quiz", background.clip.name);
        Assert.Equal(-80f, Volume(music.musicMixer));
        Assert.False(EngineHost.RunUntil(() => background.clip.name != "Quiz", 4f));

        // Leaving the quiz unmutes the mixer, and within 3 seconds the random track plays on the
        // group named "Random".
        music.LeaveQuizMusic("Ecole");
        Assert.Equal(0f, Volume(music.musicMixer));
        Assert.True(EngineHost.RunUntil(() => background.clip.name == "Random", 3f));
        Assert.Equal("Random", background.outputAudioMixerGroup.name);
    }
}

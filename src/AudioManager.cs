/*
 * Holds the effect, music and voice volumes, registers itself with the ServiceLocator in Awake and
 * loads the values from PlayerPrefs. Each setter accepts only values from 0 to 1 and raises its
 * change event after storing one; saveAll writes the raw fields back.
 */
using UnityEngine;
public class AudioManager : MonoBehaviour
{
    [Range(0.0f, 1.0f)]
    [SerializeField] private float _effectVolume;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float _musicVolume;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float _voiceVolume;

    public float EffectVolume
    {
        get { return _effectVolume; }

        set
        {
            // Out-of-range values are ignored silently: the field keeps its old value and no event
            // is raised.
            if (value <= 1 && value >= 0)
            {
                _effectVolume = value;
                if(effectVolumeChanged != null) effectVolumeChanged();
            }
        }
    }

    public float MusicVolume
    {
        get { return _musicVolume; }

        set
        {
            if (value <= 1 && value >= 0)
            {
                _musicVolume = value;
                if (musicVolumeChanged != null) musicVolumeChanged();
            }
        }
    }

    public float VoiceVolume
    {
        get { return _voiceVolume; }

        set
        {
            if (value <= 1 && value >= 0)
            {
                _voiceVolume = value;
                if(voiceVolumeChanged != null) voiceVolumeChanged();
            }
        }
    }

    /// <summary>
    /// PlayerPrefs keys shared by saveAll and loadAll.
    /// </summary>
    public const string EFFECT_VOLUM_KEY = "EFFECT_VOLUM_KEY";
    public const string MUSIC_VOLUM_KEY = "MUSIC_VOLUM_KEY";
    public const string VOICE_VOLUM_KEY = "VOICE_VOLUM_KEY";

    // Custom Delegate
    public delegate void OnVolumeChanged();

    public event OnVolumeChanged effectVolumeChanged;
    public event OnVolumeChanged musicVolumeChanged;
    public event OnVolumeChanged voiceVolumeChanged;

    private void Awake()
    { 
        ServiceLocator.AddService<AudioManager>(this.gameObject);
        loadAll();
    }

    public void saveAll()
    {
        PlayerPrefs.SetFloat(MUSIC_VOLUM_KEY, _musicVolume);
        PlayerPrefs.SetFloat(EFFECT_VOLUM_KEY, _effectVolume);
        PlayerPrefs.SetFloat(VOICE_VOLUM_KEY, _voiceVolume);
    }

    public void loadAll()
    {
        // Loading goes through the setters, so listeners are notified. A missing key defaults to
        // 0.5, and a stored value outside 0..1 leaves the serialized field unchanged.
        EffectVolume = PlayerPrefs.HasKey(EFFECT_VOLUM_KEY) ? PlayerPrefs.GetFloat(EFFECT_VOLUM_KEY) : 0.5f;
        MusicVolume = PlayerPrefs.HasKey(MUSIC_VOLUM_KEY) ? PlayerPrefs.GetFloat(MUSIC_VOLUM_KEY) : 0.5f;
        VoiceVolume = PlayerPrefs.HasKey(VOICE_VOLUM_KEY) ? PlayerPrefs.GetFloat(VOICE_VOLUM_KEY) : 0.5f;
    }
}

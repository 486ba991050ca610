using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Guarantees the GetComponent fallback in Awake finds a source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    [Header("Sources")]
    [SerializeField] private AudioSource source;
    [SerializeField] private AudioSource musicSource;

    [Header("Clips (assign your own)")]
    [SerializeField] private AudioClip correct;
    [SerializeField] private AudioClip wrong;
    [SerializeField] private AudioClip win;
    [SerializeField] private AudioClip lose;
    [SerializeField] private AudioClip select;
    [SerializeField] private AudioClip reveal;
    [SerializeField] private AudioClip click;
    [SerializeField] private AudioClip music;

    [Header("Mixer (optional)")]
    [Tooltip("Assign the AudioMixer. Leave empty to use AudioListener/source volumes instead.")]
    [SerializeField] private AudioMixer mixer;
    /// <summary>
    /// Overall effects multiplier applied in Play with or without a mixer; music is not scaled by
    /// it.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float volume = 1f;
    [SerializeField] private string masterParam = "MasterVol";
    [SerializeField] private string musicParam  = "MusicVol";
    [SerializeField] private string sfxParam    = "SfxVol";

    /// <summary>
    /// The first AudioManager to wake keeps this; later ones remove themselves.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    // Runtime 0..1 values, persisted in PlayerPrefs.
    private const string MasterKey = "vol_master";
    private const string MusicKey = "vol_music";
    private const string SfxKey = "vol_sfx";
    private float _master = 1f;
    private float _music = 1f;
    private float _sfx = 1f;

    public float MasterVolume
    {
        get => _master;
        set { _master = Mathf.Clamp01(value); Apply(masterParam, _master, MasterKey); }
    }

    public float MusicVolume
    {
        get => _music;
        set { _music = Mathf.Clamp01(value); Apply(musicParam, _music, MusicKey); }
    }

    public float SfxVolume
    {
        get => _sfx;
        set { _sfx = Mathf.Clamp01(value); Apply(sfxParam, _sfx, SfxKey); }
    }

    private void Awake()
    {
        // Destroy(this) removes only the duplicate component; its GameObject and AudioSource
        // remain.
        if (Instance != null && Instance != this) { Destroy(this); return; }
        Instance = this;

        if (source == null)
            source = GetComponent<AudioSource>();

        // Restore saved levels (1 when nothing was saved yet) and apply them.
        MasterVolume = PlayerPrefs.GetFloat(MasterKey, 1f);
        MusicVolume  = PlayerPrefs.GetFloat(MusicKey, 1f);
        SfxVolume    = PlayerPrefs.GetFloat(SfxKey, 1f);

        // Volumes are restored first, so PlayMusic starts at the saved music level. The setters
        // clamp each value to 0..1, apply it and store it again.
        if (music != null)
            PlayMusic(music);
    }

    private void OnDestroy()
    {
        // Only the current instance clears the reference, so a destroyed duplicate cannot null it.
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Write the normalized slider value (0..1) to the optional AudioMixer parameter
    /// and persist it. Without a mixer, falls back to AudioListener.volume (master)
    /// or musicSource.volume (music).
    /// </summary>
    private void Apply(string param, float value01, string prefKey)
    {
        // Stored before the mixer check, so both paths save the value.
        PlayerPrefs.SetFloat(prefKey, value01);

        // With a mixer the value goes out as decibels, 20·log10(v): 1 gives 0 dB, 0.5 about -6 dB,
        // and 0 is clamped to 0.0001, giving -80 dB, because log10(0) is undefined.
        if (mixer != null)
        {
            // Unity mixer params are typically dB; slider values are 0..1 percentages.
            mixer.SetFloat(param, Mathf.Log10(Mathf.Clamp(value01, 0.0001f, 1f)) * 20f);
            return;
        }

        if (param == masterParam)
        {
            // AudioListener.volume scales all audio, music and effects included.
            AudioListener.volume = value01;
        }
        else if (param == musicParam && musicSource != null)
        {
            musicSource.volume = value01;
        }
        // sfxParam without a mixer has no global hook — Play folds it in per one-shot.
    }

    public void PlayMusic(AudioClip clip, bool loop = true)
    {
        if (clip == null || musicSource == null) return;
        musicSource.clip = clip;
        musicSource.loop = loop;
        // With a mixer the MusicVol param handles level; without one, sync the source.
        if (mixer == null) musicSource.volume = _music;
        musicSource.Play();
    }

    public void StopMusic()
    {
        if (musicSource != null) musicSource.Stop();
    }

    public void Play(AudioClip clip, float volumeScale = 1f)
    {
        if (clip == null || source == null) return;
        // With a mixer, SfxVol handles slider level; without one, fold the 0..1 slider in here.
        float scaled = volume * volumeScale * (mixer != null ? 1f : _sfx);
        // With volume 0.8, volumeScale 1 and an SFX slider of 0.5 and no mixer, the clip plays at
        // 0.4.
        source.PlayOneShot(clip, scaled);
    }

    public void PlayCorrect() => Play(correct);
    public void PlayWrong()   => Play(wrong);
    public void PlayWin()     => Play(win);
    public void PlayLose()    => Play(lose);
    public void PlaySelect()  => Play(select);
    public void PlayReveal()  => Play(reveal);
    public void PlayClick()   => Play(click);
}

using CalculatorGame.Core;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Settings menu: 3 volume sliders (Master / Music / SFX) + a standalone Exit
/// button. Themeable / procedural (sliders + TMP labels are plain UI).
///
/// Setup:
///   Settings (this, on an INACTIVE GameObject under Menu)
///     Panel (bg + UIFlipIn-able)
///     MasterSlider / MusicSlider / SfxSlider   -> assign to the 3 Slider fields
///     MasterLabel / MusicLabel / SfxLabel (TMP) -> show "70%"(optional, auto)
///     ExitButton (always shown) -> calls Application.Quit, which only does
///     something in a built standalone player and is a no-op in the editor.
/// </summary>
public class SettingsPanel : MonoBehaviour
{
    [Header("Volume")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private TMP_Text masterLabel;
    [SerializeField] private TMP_Text musicLabel;
    [SerializeField] private TMP_Text sfxLabel;

    [Header("Exit (standalone only)")]
    [SerializeField] private Button exitButton;
    [Tooltip("Optional: a panel that flips out (UIFlipIn) before the game quits.")]
    [SerializeField] private UIFlipIn exitFlip;

    // Application.Quit only does something on a built standalone PC player
    // (Windows/Mac/Linux), never in the editor. Shown unconditionally so the
    // button works the moment the player ships as a PC build.
    private const bool CanQuit = true;

    private void Awake()
    {
        // Listeners are added once; each writes to AudioManager when one exists and always updates
        // its label.
        if (masterSlider != null) masterSlider.onValueChanged.AddListener(OnMasterChanged);
        if (musicSlider  != null) musicSlider.onValueChanged.AddListener(OnMusicChanged);
        if (sfxSlider    != null) sfxSlider.onValueChanged.AddListener(OnSfxChanged);
        if (exitButton != null)
        {
            // Forced visible regardless of its state in the scene.
            exitButton.gameObject.SetActive(true);
            exitButton.onClick.AddListener(Quit);
        }
    }

    /// <summary>
    /// Start runs after the scene's Awake calls, and SetValueWithoutNotify keeps this sync from
    /// firing the listeners and writing the values back.
    /// </summary>
    private void Start() { SyncFromAudio(); }

    private void SyncFromAudio()
    {
        var audio = AudioManager.Instance;
        // Without an AudioManager, every slider and label shows full volume (1, "100%").
        float master = audio != null ? audio.MasterVolume : 1f;
        float music = audio != null ? audio.MusicVolume : 1f;
        float sfx  = audio != null ? audio.SfxVolume : 1f;
        if (masterSlider != null) masterSlider.SetValueWithoutNotify(master);
        if (musicSlider  != null) musicSlider.SetValueWithoutNotify(music);
        if (sfxSlider    != null) sfxSlider.SetValueWithoutNotify(sfx);
        UpdateLabel(masterLabel, master);
        UpdateLabel(musicLabel, music);
        UpdateLabel(sfxLabel, sfx);
    }

    private void OnMasterChanged(float v)
    {
        if (AudioManager.Instance != null) AudioManager.Instance.MasterVolume = v;
        UpdateLabel(masterLabel, v);
    }

    private void OnMusicChanged(float v)
    {
        if (AudioManager.Instance != null) AudioManager.Instance.MusicVolume = v;
        UpdateLabel(musicLabel, v);
    }

    private void OnSfxChanged(float v)
    {
        if (AudioManager.Instance != null) AudioManager.Instance.SfxVolume = v;
        UpdateLabel(sfxLabel, v);
    }

    private static void UpdateLabel(TMP_Text label, float value01)
    {
        // Values are taken as 0..1, so 0.7 shows "70%". RoundToInt rounds halves to even, so 0.125
        // shows "12%".
        if (label != null) label.text = Mathf.RoundToInt(value01 * 100f) + "%";
    }

    /// <summary>Standalone Exit: optional flip-out, then actually quit the PC build.</summary>
    public void Quit()
    {
        // With a flip panel, quitting waits for the close animation; without one, it quits at
        // once.
        if (exitFlip != null) exitFlip.PlayOut(DoQuit);
        else DoQuit();
    }

    // Split out so it can be passed as the flip-out completion callback.
    private void DoQuit() => Application.Quit();
}

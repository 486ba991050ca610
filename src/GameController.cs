/*
 * Runs the menu → level → end-screen loop around a Core GameSession. Start wires the menu, pause
 * and end buttons plus the calculator's submit event. Each button routes to StartGame, NextLevel
 * or RetryLevel, which all end in BeginLevel; BeginLevel builds a fresh session from the
 * LevelGenerator and resets the target display. Typed expressions go through
 * HandleCalculatorSubmit into SubmitExpression, which forwards them to the session, updates target
 * colours and score, and starts the end flow once the session reports Finished. _session,
 * _isPaused, _matchedCount and _targetStates are shared by these paths and gate input, pausing and
 * the quota reveal. Panels appear with a scale pop and shrink out before being deactivated.
 */
using CalculatorGame.Core;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game brain: shows the right panel, feeds the calculator into Core.GameSession,
/// and reflects state into the TMP targets/score/stats.
///
/// Scene wiring:
///   menuPanel / gamePanel  – the two top-level screens.
///   calculator             – reference to the Calculator component.
///   easyBtn/mediumBtn/hardBtn/scalingBtn – menu start buttons (optional; null if unwired).
///   targetLabels           – TMP labels, revealed one per round.
///   targetScoreText        – quota value, counted up at game end when every target was matched.
///   scoreText              – live score after each round.
///   levelCountText         – completed levels.
///   pauseButton / pausePanel / resumeButton / pauseMenuButton – in-level pause controls.
///   endPanel / endTitleText / endDetailText / nextLevelButton / retryButton / endMenuButton –
///       win vs lose screen controls.
/// Seed: 0 for random; nonzero → deterministic via CalculatorGame.Core.LevelGenerator(seed).
/// </summary>
public class GameController : MonoBehaviour
{
    // ---------------------------------------------------------------- UI refs
    [Header("Panels")]
    [SerializeField] GameObject menuPanel;
    [SerializeField] GameObject gamePanel;

    [Header("Input")]
    [SerializeField] Calculator calculator;

    [Header("Menu Buttons")]
    [SerializeField] Button easyBtn;
    [SerializeField] Button mediumBtn;
    [SerializeField] Button hardBtn;
    [SerializeField] Button scalingBtn;

    [Header("Targets")]
    [SerializeField] Transform targetsRoot;
    [SerializeField] TMP_Text[] targetLabels;
    [SerializeField] TMP_Text difficultyText;

    [Header("Target Score (quota reveal)")]
    [SerializeField] TMP_Text targetScoreText;

    [Header("Stats (StatScreen)")]
    [SerializeField] TMP_Text scoreText;
    [SerializeField] TMP_Text levelCountText;

    // ---------------------------------------------------------------- config
    [SerializeField] int seed = 0;
    [Header("Config")]
    [SerializeField] int startLevel = 1;

    [Header("Pause")]
    [SerializeField] GameObject pausePanel;
    [SerializeField] Button pauseButton;
    [SerializeField] Button resumeButton;
    [SerializeField] Button pauseMenuButton;

    [Header("End Screen")]
    [SerializeField] GameObject endPanel;
    [SerializeField] TMP_Text endTitleText;
    [SerializeField] TMP_Text endDetailText;
    [SerializeField] Button nextLevelButton;
    [SerializeField] Button retryButton;
    [SerializeField] Button endMenuButton;
    [SerializeField] ScreenShake screenShake;
    [SerializeField] ScreenFlash screenFlash;

    [Header("Quota Reveal Animation")]
    [SerializeField] float countUpDuration = 1.5f;
    [SerializeField] float targetScoreStartFontSize = 28f;
    [SerializeField] float targetScoreEndFontSize = 72f;
    [SerializeField] Ease revealEase = Ease.OutCubic;
    [SerializeField] string winTitle = "LEVEL CLEAR";
    [SerializeField] string loseTitle = "GAME OVER";

    [Header("Active Target Indicator")]
    [SerializeField] bool useTargetColors = true;
    [SerializeField] Color activeTargetColor = new Color(0.65f, 1f, 0.45f);
    [SerializeField] Color completedTargetColor = new Color(0.35f, 0.75f, 0.35f);
    [SerializeField] Color wrongTargetColor = new Color(1f, 0.35f, 0.3f);
    [SerializeField] Color hiddenTargetColor = new Color(0.3f, 0.45f, 0.3f);
    [SerializeField] float activeTargetPop = 0.25f;
    [SerializeField] float activeTargetPopDuration = 0.35f;

    [Header("Panel Pop Animation")]
    [SerializeField] float panelPopDuration = 0.3f;
    [SerializeField] Ease panelPopEase = Ease.OutBack;

    // Quiet juice (optional: SFX are usually silent until clips are assigned).
    [Header("Juice (optional)")]
    [SerializeField] bool enableJuice = true;
    [SerializeField] Color loseFlashColor = new Color(1f, 0.3f, 0.3f, 1f);

    // ---------------------------------------------------------------- runtime
    LevelGenerator _generator;
    GameSession _session;
    int _levelsCompleted;
    int _matchedCount;        // 0..5 targets consumed this game (for quota-reveal gate).
    DifficultyMode _currentMode;
    int _currentLevel;
    bool _isPaused;
    /// <summary>
    /// Runs parallel to targetLabels (same index = same round) and is re-sized in BeginLevel; it
    /// only drives label colours.
    /// </summary>
    TargetState[] _targetStates;

    /// <summary>
    /// A label is Hidden until its round is reached, Active while current, then Correct or Wrong
    /// once the round is left.
    /// </summary>
    enum TargetState { Hidden, Active, Correct, Wrong }

    public GameSession Session => _session;
    public int LevelsCompleted => _levelsCompleted;
    public bool IsPaused => _isPaused;

    // ============================================================ lifecycle
    void Awake()
    {
        // A seed of 0 uses the parameterless generator; any other value is passed to the seeded
        // constructor.
        _generator = seed == 0 ? new LevelGenerator() : new LevelGenerator(seed);

        // Auto-assemble target labels from a unique subtree (fallback if explicit array is null).
        if (targetLabels == null || targetLabels.Length == 0)
        {
            if (targetsRoot != null)
            {
                // Passing true also collects labels on inactive children; the returned hierarchy
                // order becomes the round order of the array.
                targetLabels = targetsRoot.GetComponentsInChildren<TMP_Text>(true);
            }
        }
    }

    void Start()
    {
        // Each start button plays the select sound and begins a new game; the medium button maps
        // to DifficultyMode.Normal.
        if (easyBtn    != null) easyBtn.onClick.AddListener(() => { UiSelect(); StartGame(DifficultyMode.Easy);    });
        if (mediumBtn  != null) mediumBtn.onClick.AddListener(() => { UiSelect(); StartGame(DifficultyMode.Normal);  });
        if (hardBtn    != null) hardBtn.onClick.AddListener(() => { UiSelect(); StartGame(DifficultyMode.Hard);    });
        if (scalingBtn != null) scalingBtn.onClick.AddListener(() => { UiSelect(); StartGame(DifficultyMode.Scaling); });

        // Subscribed here and removed in OnDestroy so a destroyed controller no longer receives
        // submissions.
        if (calculator != null) calculator.ExpressionSubmitted += HandleCalculatorSubmit;
        if (pauseButton != null) pauseButton.onClick.AddListener(() => { UiSelect(); Pause(); });
        if (resumeButton != null) resumeButton.onClick.AddListener(() => { UiSelect(); Resume(); });
        if (pauseMenuButton != null) pauseMenuButton.onClick.AddListener(() => { UiSelect(); ShowMenu(); });
        if (nextLevelButton != null) nextLevelButton.onClick.AddListener(() => { UiSelect(); NextLevel(); });
        if (retryButton != null) retryButton.onClick.AddListener(() => { UiSelect(); RetryLevel(); });
        if (endMenuButton != null) endMenuButton.onClick.AddListener(() => { UiSelect(); ShowMenu(); });

        // Runs before any session exists, so the score label reads "0" and the level count shows
        // the initial 0.
        UpdateStats();
        ShowMenu();
    }

    void OnDestroy()
    {
        if (calculator != null) calculator.ExpressionSubmitted -= HandleCalculatorSubmit;
    }

    // ============================================================ navigation
    public void ShowMenu()
    {
        // Leaving to the menu clears the pause flag and re-enables the pause button so it is ready
        // for the next level.
        _isPaused = false;
        HidePanel(pausePanel);
        HidePanel(endPanel);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (pauseButton != null) pauseButton.gameObject.SetActive(true);
        ShowPanel(menuPanel);
        if (calculator != null) calculator.SetGameMode(false);
    }

    public void StartGame(DifficultyMode mode)
    {
        _currentMode = mode;
        // startLevel values below 1 are clamped, e.g. 0 or -3 start at level 1.
        _currentLevel = Mathf.Max(1, startLevel);
        _levelsCompleted = 0;
        UpdateStats();
        BeginLevel();
    }

    public void NextLevel()
    {
        // Keeps the current mode and the completed-level count; only the level number grows.
        _currentLevel++;
        BeginLevel();
    }

    public void RetryLevel()
    {
        // Calls Generate again with the same level number and mode instead of reusing the previous
        // session.
        BeginLevel();
    }

    void BeginLevel()
    {
        // Each level replaces the session, so score and round progress of the previous level are
        // discarded.
        _session = new GameSession(_generator.Generate(_currentLevel, _currentMode));
        // Reset per level, so the quota-reveal gate counts only rounds accepted in this level.
        _matchedCount = 0;
        _isPaused = false;

        HidePanel(menuPanel);
        HidePanel(pausePanel);
        HidePanel(endPanel);
        if (gamePanel != null) gamePanel.SetActive(true);
        if (pauseButton != null) pauseButton.gameObject.SetActive(true);
        if (difficultyText != null)
            difficultyText.text = $"Difficulty: {_currentMode}  ·  L{_currentLevel}";
        if (targetScoreText != null) targetScoreText.gameObject.SetActive(false);

        if (calculator != null)
        {
            calculator.SetGameMode(true);
            calculator.ClearExpression();
        }

        // Recreated per level with one slot per label (0 slots when no labels), so no state
        // carries over before HideAllTargets marks every slot Hidden.
        _targetStates = new TargetState[targetLabels != null ? targetLabels.Length : 0];
        HideAllTargets();
        ActivateRound(0);        // Round 1 target is visible from the start; future ones stay hidden.
        UpdateScore();
    }

    public void Pause()
    {
        // Ignored when no level has started, after it finished, or when already paused.
        if (_session == null || _session.Finished || _isPaused) return;
        _isPaused = true;
        if (gamePanel != null) gamePanel.SetActive(false);
        if (pauseButton != null) pauseButton.gameObject.SetActive(false);
        ShowPanel(pausePanel);
    }

    public void Resume()
    {
        if (!_isPaused) return;
        _isPaused = false;
        HidePanel(pausePanel);
        if (gamePanel != null) gamePanel.SetActive(true);
        if (pauseButton != null) pauseButton.gameObject.SetActive(true);
    }

    public void TogglePause()
    {
        if (_isPaused) Resume();
        else Pause();
    }

    // ============================================================ gameplay
    void HandleCalculatorSubmit(string expression)
    {
        // Same gate as SubmitExpression, checked here too so input while paused or finished leaves
        // the calculator untouched.
        if (_session == null || _session.Finished || _isPaused) return;

        // Read before submitting; it decides below whether a non-matching expression stays on the
        // calculator.
        DifficultyMode modeAtSubmit = _session.Spec.Mode;
        RoundResult result = SubmitExpression(expression);

        if (calculator == null) return;

        // An accepted answer clears the input so the next round starts empty.
        if (result.Accepted)
        {
            calculator.ClearExpression();
            return;
        }

        switch (result.Rejection)
        {
            case RoundRejection.Invalid:
                calculator.ShowMessage("Invalid");
                break;
            case RoundRejection.CharLimit:
                calculator.ShowMessage("Too long");
                break;
            // On a miss the expression is cleared only when the mode has no MistakeBuffer; with
            // the buffer it stays for editing. Invalid and CharLimit keep the text and show a
            // message instead.
            case RoundRejection.NoMatch:
                if (!GameRules.Settings(modeAtSubmit).MistakeBuffer)
                    calculator.ClearExpression();
                break;
        }
    }

    /// <summary>
    /// Submit a typed candidate for the current round. Score/targets/finish update automatically.
    /// </summary>
    public RoundResult SubmitExpression(string expression)
    {
        // Submissions outside a running, unpaused level return a result whose Rejection is None
        // and change nothing.
        if (_session == null || _session.Finished || _isPaused)
            return new RoundResult { Rejection = RoundRejection.None };

        // Advancement is detected by comparing RoundIndex, because a rejected submission can also
        // move the session to the next round.
        int indexBefore = _session.RoundIndex;
        RoundResult result = _session.Submit(expression);
        bool advanced = _session.RoundIndex > indexBefore;

        if (result.Accepted)
        {
            // Counts accepted rounds for the quota-reveal check in OnGameFinished.
            _matchedCount++;
            OnCorrect();
        }
        else if (result.Rejection == RoundRejection.NoMatch
              || result.Rejection == RoundRejection.Invalid
              || result.Rejection == RoundRejection.CharLimit)
        {
            // Only these three rejection kinds shake and play the wrong sound; other results give
            // no feedback.
            OnWrong();
        }

        if (advanced)
        {
            // Marks the round just left (indexBefore), Correct if accepted, otherwise Wrong.
            MarkRound(indexBefore, result.Accepted);
        }

        UpdateScore();

        // When the round did not advance, ActivateRound gets the same index again, which
        // re-reveals and re-pops that label while its state stays Active.
        if (_session.Finished)
        {
            OnGameFinished();
        }
        else
        {
            ActivateRound(_session.RoundIndex);
        }
        return result;
    }

    void OnGameFinished()
    {
        if (calculator != null) calculator.SetGameMode(false);

        // The count-up plays only when every round was accepted; e.g. with RoundsPerGame 5, four
        // matches go straight to the end screen.
        if (_matchedCount >= GameRules.RoundsPerGame)
        {
            PlayQuotaReveal();
        }
        else
        {
            ShowEndScreen(_session.Passed);
        }
    }

    void PlayQuotaReveal()
    {
        // Without a quota label the animation is skipped and the end screen shows at once.
        if (targetScoreText == null)
        {
            ShowEndScreen(_session.Passed);
            return;
        }

        int quota = _session.Quota;
        // A non-positive configured start size falls back to the label's current font size.
        float startFont = targetScoreStartFontSize > 0 ? targetScoreStartFontSize : targetScoreText.fontSize;

        targetScoreText.gameObject.SetActive(true);
        targetScoreText.fontSize = startFont;
        targetScoreText.text = "0";
        OnReveal();

        // The eased t runs 0→1; the text shows round(lerp(0, quota, t)), e.g. quota 120 at t = 0.5
        // shows 60, while the font grows from startFont to the end size.
        var tween = Tween.Custom(0f, 1f, countUpDuration, t =>
        {
            // Guards against the label being destroyed while the tween is still running.
            if (targetScoreText == null) return;
            int value = Mathf.RoundToInt(Mathf.Lerp(0f, quota, t));
            targetScoreText.text = value.ToString();
            targetScoreText.fontSize = Mathf.Lerp(startFont, targetScoreEndFontSize, t);
        }, revealEase);

        tween.OnComplete(() =>
        {
            if (targetScoreText != null)
            {
                // Forces the exact quota as the final text; the end screen waits until this
                // completion callback runs.
                targetScoreText.text = quota.ToString();
            }
            ShowEndScreen(_session.Passed);
        });
    }

    void ShowEndScreen(bool won)
    {
        if (won)
        {
            // Only wins count; the counter is reset in StartGame.
            _levelsCompleted++;
            UpdateStats();
        }

        if (endTitleText != null)
            endTitleText.text = won ? winTitle : loseTitle;

        if (endDetailText != null && _session != null)
            endDetailText.text = $"{_session.TotalScore:0} / {_session.Quota}";

        // A win offers only Next, a loss only Retry; the menu button is left as it is.
        if (nextLevelButton != null)
            nextLevelButton.gameObject.SetActive(won);
        if (retryButton != null)
            retryButton.gameObject.SetActive(!won);
        if (pauseButton != null)
            pauseButton.gameObject.SetActive(false);

        ShowPanel(endPanel);

        if (won) OnWin();
        else OnLose();
    }

    // ============================================================ juice
    void UiSelect()
    {
        // Plays regardless of enableJuice, unlike the gameplay feedback below.
        if (AudioManager.Instance != null) AudioManager.Instance.PlaySelect();
    }

    void OnCorrect()
    {
        if (!enableJuice) return;
        if (AudioManager.Instance != null) AudioManager.Instance.PlayCorrect();
    }

    void OnWrong()
    {
        if (!enableJuice) return;
        // Each effect is null-checked on its own, so a missing shake component still lets the
        // sound play.
        if (screenShake != null) screenShake.Shake();
        if (AudioManager.Instance != null) AudioManager.Instance.PlayWrong();
    }

    void OnReveal()
    {
        if (!enableJuice) return;
        if (AudioManager.Instance != null) AudioManager.Instance.PlayReveal();
    }

    void OnWin()
    {
        if (!enableJuice) return;
        if (AudioManager.Instance != null) AudioManager.Instance.PlayWin();
    }

    void OnLose()
    {
        if (!enableJuice) return;
        // The flash is skipped when no ScreenFlash is assigned; the lose sound still plays.
        if (screenFlash != null) screenFlash.Flash(loseFlashColor);
        if (AudioManager.Instance != null) AudioManager.Instance.PlayLose();
    }

    // ============================================================ target display
    /// <summary>
    /// Reveal a single target label by index.
    /// </summary>
    void RevealTarget(int index)
    {
        // Out-of-range or missing labels are ignored; if the spec has fewer targets than labels,
        // the extra labels keep "???".
        if (_session == null || targetLabels == null) return;
        if (index < 0 || index >= targetLabels.Length) return;
        if (targetLabels[index] == null) return;

        int[] targets = _session.Spec.Targets;
        if (index < targets.Length)
            targetLabels[index].text = $"T{index + 1}: {targets[index]}";
    }

    void HideAllTargets()
    {
        if (targetLabels == null) return;
        for (int i = 0; i < targetLabels.Length; i++)
        {
            // Labels are numbered from 1, so index 0 shows "T1: ???".
            if (targetLabels[i] != null) targetLabels[i].text = $"T{i + 1}: ???";
            if (_targetStates != null && i < _targetStates.Length)
                _targetStates[i] = TargetState.Hidden;
        }
        RefreshTargetColors();
    }

    void ActivateRound(int index)
    {
        RevealTarget(index);
        // Only a Hidden slot is promoted to Active, so calling this again for a round already
        // marked Correct or Wrong keeps that mark.
        if (_targetStates != null && index >= 0 && index < _targetStates.Length
            && _targetStates[index] == TargetState.Hidden)
            _targetStates[index] = TargetState.Active;
        RefreshTargetColors();
        if (targetLabels != null && index >= 0 && index < targetLabels.Length && targetLabels[index] != null)
            PopTarget(targetLabels[index].transform);
    }

    void MarkRound(int index, bool correct)
    {
        if (_targetStates != null && index >= 0 && index < _targetStates.Length)
            _targetStates[index] = correct ? TargetState.Correct : TargetState.Wrong;
        RefreshTargetColors();
    }

    void RefreshTargetColors()
    {
        // With useTargetColors off, labels keep whatever colour they already had.
        if (targetLabels == null || !useTargetColors || _targetStates == null) return;
        for (int i = 0; i < targetLabels.Length; i++)
        {
            if (targetLabels[i] == null || i >= _targetStates.Length) continue;
            targetLabels[i].color = ColorForState(_targetStates[i]);
        }
    }

    Color ColorForState(TargetState state)
    {
        switch (state)
        {
            case TargetState.Active:  return activeTargetColor;
            case TargetState.Correct: return completedTargetColor;
            case TargetState.Wrong:   return wrongTargetColor;
            // Hidden falls through to the default branch.
            default:                  return hiddenTargetColor;
        }
    }

    void PopTarget(Transform t)
    {
        // A pop strength of 0 or less turns the punch off.
        if (t == null || activeTargetPop <= 0f) return;
        Tween.PunchScale(t, Vector3.one * activeTargetPop, activeTargetPopDuration, 10, true);
    }

    // ============================================================ panel pop
    void ShowPanel(GameObject panel)
    {
        if (panel == null) return;
        // A UIFlipIn on the panel replaces the generic scale pop below.
        bool hasFlip = panel.TryGetComponent<UIFlipIn>(out _);
        // A hide tween still running would deactivate the panel when it completes, so that hide is
        // finished now and the panel is shown afresh.
        if (panel.activeSelf && Tween.StopAll(panel.transform) > 0) { panel.SetActive(false); panel.transform.localScale = Vector3.one; }
        panel.SetActive(true);
        if (!hasFlip)
            Tween.Scale(panel.transform, 0.85f, 1f, panelPopDuration, panelPopEase);
        // If UIFlipIn is present, it owns the flip animation — skip generic pop.
    }

    void HidePanel(GameObject panel)
    {
        // Inactive panels are skipped, so no shrink tween starts on a panel that is already
        // hidden.
        if (panel == null || !panel.activeSelf) return;
        // Shrinks from the current x scale to 0.7; the scale is reset to one only after the panel
        // is deactivated.
        var t = Tween.Scale(panel.transform, panel.transform.localScale.x, 0.7f, panelPopDuration, Ease.InBack);
        t.OnComplete(() =>
        {
            // Unity's null check covers a panel destroyed before the tween finished.
            if (panel == null) return;
            panel.SetActive(false);
            panel.transform.localScale = Vector3.one;
        });
    }

    // ============================================================ readouts
    void UpdateScore()
    {
        if (scoreText != null && _session != null)
            scoreText.text = _session.TotalScore.ToString("0.##");
    }

    void UpdateStats()
    {
        if (levelCountText != null)
            levelCountText.text = _levelsCompleted.ToString();
        // Writes "0" only while no session exists; after a level the label keeps that session's
        // last score.
        if (scoreText != null && _session == null)
            scoreText.text = "0";
    }
}

using System;

namespace CalculatorGame.Core
{
    /// <summary>
    /// Difficulty preset. Behaviors (quota scale, score multiplier) are preset
    /// differences only, never branching formula logic.
    /// </summary>
    public enum DifficultyMode
    {
        /// <summary>
        /// Settings falls back to Normal for any value it does not list.
        /// </summary>
        Normal,
        Easy,
        Hard,
        /// <summary>Preset with randomized modifiers.</summary>
        Scaling,
    }

    /// <summary>
    /// Per-mode tunables as a single struct so new modes can be added without
    /// touching call sites.
    /// </summary>
    public struct DifficultySettings
    {
        /// <summary>Multiplies level quota (Easy lowers it, Hard raises it).</summary>
        public float QuotaScale;
        /// <summary>Multiplies every round's score (Easy 2, Normal 1.5, Hard 1,
        /// Scaling 0.8).</summary>
        public float ScoreMultiplier;
        /// <summary>Whether <see cref="GameRules.FatigueMultiplier"/> applies
        /// (repeat-signature penalty).</summary>
        public bool TemplateFatigue;
        /// <summary>Whether a missed target replays the same round without a
        /// penalty instead of penalising and advancing.</summary>
        public bool MistakeBuffer;
        public int CharLimit;
        /// <summary>True for modes whose modifiers are randomized.</summary>
        public bool RandomModifiers;
    }

    public struct GameSpec
    {
        public int Level;
        public DifficultyMode Mode;
        public int[] Targets;
        public int Quota;
    }

    /// <summary>The single source of truth for the single-player rules.
    /// Numbers only live here.</summary>
    public static class GameRules
    {
        // ---------------------------------------------------------------------
        // Rounds and scoring constants
        // ---------------------------------------------------------------------

        /// <summary>Rounds per game. Always 5, never configurable.</summary>
        public const int RoundsPerGame = 5;

        /// <summary>Minimum possible round score</summary>
        public const float ScoreFloor = 115f;
        /// <summary>Maximum possible round score</summary>
        public const float ScoreCeiling = 500f;
        public const int BaseClear = 100;

        public const int AdditivePoints = 15;      // +, -
        public const int MultiplicativePoints = 35; // ×, ÷
        public const int ModuloPoints = 60;        // %
        public const int DecimalBonus = 40;        // only if '.' is used
        public const int PrimeBonus = 25;          // needs PrimeBonusMinDistinct distinct primes
        /// <summary>Distinct-prime minimum for <see cref="PrimeBonus"/> to be awarded</summary>
        public const int PrimeBonusMinDistinct = 2;

        public const float DepthMult0 = 1.0f;      // no ()
        public const float DepthMult1 = 1.5f;      // one level of ()
        /// <summary>
        /// Any depth of 2 or more gets 2.2; deeper nesting earns nothing extra.
        /// </summary>
        public const float DepthMult2Plus = 2.2f;  // deeper nesting

        /// <summary>Score multiplier applied when repeat-signature fatigue is
        /// detected (currently 1.0, i.e. no penalty).</summary>
        public const float FatigueMultiplier = 1.0f;
        /// <summary>Score subtracted on a miss, floored at 0. Not applied when
        /// <see cref="DifficultySettings.MistakeBuffer"/> replays the round.</summary>
        public const float WrongAnswerPenalty = 100f;

        // ---------------------------------------------------------------------
        // Targets and quotas
        // ---------------------------------------------------------------------

        /// <summary>Target value range for a level.</summary>
        public static int TargetMin(int level) => PrimeBonus + AdditivePoints * level;
        /// <summary>
        /// Level 1 targets span 40..195. TargetMin is 25 + 15 * level and reuses PrimeBonus and
        /// AdditivePoints, so retuning those moves the range.
        /// </summary>
        public static int TargetMax(int level) => 150 + 45 * level;

        /// <summary>Level-dependent rate (0.35 at level 1, capped at 0.85) used
        /// by <see cref="AverageRoundTarget"/>.</summary>
        public static float DifficultyCoefficient(int level) => Math.Min(0.85f, 0.35f + 0.05f * (level - 1));

        /// <summary>Projected average score per round, between
        /// <see cref="ScoreFloor"/> and <see cref="ScoreCeiling"/>:
        /// average = 115 + coeff * (500 - 115) (level 1: 249.75).</summary>
        public static float AverageRoundTarget(int level) => ScoreFloor + DifficultyCoefficient(level) * (ScoreCeiling - ScoreFloor);

        /// <summary>Base quota for a level (independent of mode)</summary>
        public static int BaseQuota(int level) => (int)Math.Round(RoundsPerGame * AverageRoundTarget(level), MidpointRounding.AwayFromZero);

        /// <summary>Quota for a level and mode (Easy/Hard scale the base quota,
        /// Normal/Scaling leave it unchanged)</summary>
        public static int ScaledQuota(int level, DifficultyMode mode) => (int)Math.Round(BaseQuota(level) * Settings(mode).QuotaScale, MidpointRounding.AwayFromZero);

        // ---------------------------------------------------------------------
        // Scoring helpers (pure, deterministic - used by ScoreCalculator and tests)
        // ---------------------------------------------------------------------

        public static float DepthMultiplier(int depth) =>
            depth <= 0 ? DepthMult0 : (depth == 1 ? DepthMult1 : DepthMult2Plus);

        /// <summary>The three named presets, plus Scaling.</summary>
        public static DifficultySettings Settings(DifficultyMode mode)
        {
            // Level 1 base quota is 5 * 249.75 = 1248.75, rounded to 1249; Easy scales it to 874
            // and Hard to 1561. The coefficient reaches its 0.85 cap at level 11.
            switch (mode)
            {
                case DifficultyMode.Easy:
                    // Easy has a lower quota, doubled score and no fatigue, and a miss replays the
                    // round.
                    return new DifficultySettings { QuotaScale = 0.7f, ScoreMultiplier = 2.0f, TemplateFatigue = false, MistakeBuffer = true,  CharLimit = 0,  RandomModifiers = false };
                case DifficultyMode.Hard:
                    // Hard has a quota 25% higher, no score boost and a CharLimit of 12.
                    return new DifficultySettings { QuotaScale = 1.25f, ScoreMultiplier = 1.0f, TemplateFatigue = true,  MistakeBuffer = false, CharLimit = 12, RandomModifiers = false };
                case DifficultyMode.Scaling:
                    // Scaling scores at 0.8 with the quota unchanged; only RandomModifiers marks
                    // it as randomized.
                    return new DifficultySettings { QuotaScale = 1.0f, ScoreMultiplier = 0.8f, TemplateFatigue = true, MistakeBuffer = false, CharLimit = 0, RandomModifiers = true };
                default:
                    // Normal's multiplier is taken from DepthMult1 (1.5), so retuning the
                    // one-level depth multiplier also rescales Normal scoring.
                    return new DifficultySettings { QuotaScale = 1.0f, ScoreMultiplier = DepthMult1, TemplateFatigue = true,  MistakeBuffer = false, CharLimit = 0,  RandomModifiers = false };
            }
        }

        /// <summary>Deterministic primality (plain trial division, integer only)</summary>
        public static bool IsPrime(long n)
        {
            // Values below 2 are not prime; 2 and 3 are.
            if (n < 2) return false;
            if (n < 4) return true;
            if (n % 2 == 0) return false;
            // Only odd divisors up to the square root are tried: 97 tests 3, 5, 7 and 9 before
            // passing.
            for (long d = 3; d * d <= n; d += 2)
                if (n % d == 0) return false;
            return true;
        }
    }
}

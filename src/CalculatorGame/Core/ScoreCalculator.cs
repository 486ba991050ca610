/*
 * Scores one round by checking a submitted expression against a target under the chosen
 * difficulty's settings. Empty, over-length, unparseable or non-matching input is rejected with a
 * reason. An accepted expression earns points from the operators and features the analyzer
 * reports, scaled by a depth multiplier and a mode multiplier. The last accepted expression's
 * signature is kept so that an immediate repeat can trigger fatigue, and Reset clears it between
 * games.
 */
using System;

namespace CalculatorGame.Core
{
    public enum RoundRejection
    {
        None,
        Empty,
        Invalid,
        NoMatch,
        CharLimit
    }

    public struct RoundResult
    {
        public bool Accepted;
        public bool Matched;
        public RoundRejection Rejection;
        public ExpressionInfo Expression;
        public ScoreBreakdown Score;
    }

    public class ScoreCalculator
    {
        const double MatchEpsilon = 1e-6;
        /// <summary>
        /// Only accepted rounds update this, so rejected attempts leave the fatigue comparison
        /// unchanged.
        /// </summary>
        string _lastSignature;

        public void Reset()
        {
            _lastSignature = null;
        }

        public RoundResult Score(string expression, int target, DifficultyMode mode)
        {
            var settings = GameRules.Settings(mode);
            var result = new RoundResult();
            if (string.IsNullOrWhiteSpace(expression))
            {
                result.Rejection = RoundRejection.Empty;
                return result;
            }
            // Length is measured after trimming, so surrounding spaces don't count, and a limit of
            // zero or less disables the check.
            if (settings.CharLimit > 0 && expression.Trim().Length > settings.CharLimit)
            {
                result.Rejection = RoundRejection.CharLimit;
                return result;
            }

            var info = ExpressionAnalyzer.Analyze(expression);
            result.Expression = info;

            if (!info.Valid)
            {
                result.Rejection = RoundRejection.Invalid;
                return result;
            }

            // A tolerance is used because the value is floating point; for example, 6.0000000001
            // still matches target 6.
            result.Matched = Math.Abs(info.Value - target) < MatchEpsilon;
            if (!result.Matched)
            {
                result.Rejection = RoundRejection.NoMatch;
                return result;
            }

            result.Accepted = true;
            result.Score = Evaluate(info, settings);
            // Set after Evaluate so fatigue compares against the previous accepted round, not this
            // one.
            _lastSignature = info.Signature;
            return result;
        }

        ScoreBreakdown Evaluate(ExpressionInfo info, DifficultySettings settings)
        {
            var s = new ScoreBreakdown { Base = GameRules.BaseClear };
            // Each operator counts once however often it appears, so using both plus and minus
            // earns AdditivePoints twice.
            if (info.HasPlus) s.AdditivePoints += GameRules.AdditivePoints;
            if (info.HasMinus) s.AdditivePoints += GameRules.AdditivePoints;
            if (info.HasMultiply) s.MultiplicativePoints += GameRules.MultiplicativePoints;
            if (info.HasDivide) s.MultiplicativePoints += GameRules.MultiplicativePoints;
            if (info.HasModulo) s.ModuloPoints = GameRules.ModuloPoints;
            if (info.HasDecimal) s.DecimalBonus = GameRules.DecimalBonus;
            if (info.DistinctPrimes >= GameRules.PrimeBonusMinDistinct) s.PrimeBonus = GameRules.PrimeBonus;

            var multiplier = GameRules.DepthMultiplier(info.Depth);
            var fatigued = settings.TemplateFatigue
                        && _lastSignature != null
                        && _lastSignature == info.Signature;
            // Fatigue replaces the depth multiplier rather than compounding with it.
            if (fatigued) multiplier = GameRules.FatigueMultiplier;

            s.Multiplier = multiplier;
            s.ModeMultiplier = settings.ScoreMultiplier;
            s.FatigueTriggered = fatigued;
            s.Total = s.Subtotal * multiplier * settings.ScoreMultiplier;
            return s;
        }
    }
}

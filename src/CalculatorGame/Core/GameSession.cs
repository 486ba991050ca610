using System;

namespace CalculatorGame.Core
{
    /// <summary>
    /// One game: 5 fixed target rounds. A correct submission adds its score;
    /// a miss subtracts <see cref="GameRules.WrongAnswerPenalty"/> (floored at
    /// 0). Either way the game advances, unless the mode's mistake buffer
    /// replays the missed round. Win/loss is computed once at the end of the
    /// game.
    /// </summary>
    public class GameSession
    {
        private readonly GameSpec _spec;
        private readonly ScoreCalculator _calculator = new ScoreCalculator();

        public int RoundIndex { get; private set; } // rounds completed (0-based)
        public float TotalScore { get; private set; }
        public GameSpec Spec => _spec;
        public int Quota => _spec.Quota;

        /// <summary>
        /// RoundIndex doubles as the index into Targets, so Targets needs at least RoundsPerGame
        /// entries.
        /// </summary>
        public bool Finished => RoundIndex >= GameRules.RoundsPerGame;
        /// <summary>True only once the game is finished AND total score reached the quota</summary>
        public bool Passed => Finished && TotalScore >= _spec.Quota;

        /// <summary>Target for the current (not yet completed) round; 0 when finished.</summary>
        public int CurrentTarget => Finished ? 0 : _spec.Targets[RoundIndex];

        public GameSession(GameSpec spec)
        {
            _spec = spec;
            _calculator.Reset();
        }

        /// <summary>Submit an answer for the current round.</summary>
        public RoundResult Submit(string expression)
        {
            // After the fifth round, a submission changes nothing and returns a default result.
            if (Finished) return new RoundResult { Rejection = RoundRejection.None };

            var result = _calculator.Score(expression, CurrentTarget, _spec.Mode);
            // Easy mode's safety net: a failed round doesn't penalise or advance.
            bool buffered = GameRules.Settings(_spec.Mode).MistakeBuffer && !result.Accepted;
            if (result.Accepted)
            {
                TotalScore += result.Score.Total;
            }
            else if (!buffered)
            {
                // Floored at zero: 60 points minus the 100 penalty leaves 0.
                TotalScore = Math.Max(0f, TotalScore - GameRules.WrongAnswerPenalty);
            }
            if (!buffered) RoundIndex++;

            return result;
        }
    }
}

using System;
using System.Collections.Generic;

namespace CalculatorGame.Core
{
    /// <summary>
    /// Produces 5 target values per game from the per-mode level: each round's
    /// target is an independent uniform random number in
    /// [TargetMin(level), TargetMax(level)] (reproducible with a seed), and the
    /// quota is BaseQuota(level) scaled by the mode via
    /// <see cref="DifficultySettings.QuotaScale"/>.
    /// </summary>
    public class LevelGenerator
    {
        private readonly Random _rng;

        public LevelGenerator() { _rng = new Random(); }
        /// <summary>
        /// A fixed seed reproduces the same target sequence.
        /// </summary>
        public LevelGenerator(int seed) { _rng = new Random(seed); }

        public GameSpec Generate(int level, DifficultyMode mode)
        {
            if (level < 1) level = 1;

            int min = GameRules.TargetMin(level);
            int max = GameRules.TargetMax(level);
            int[] targets = new int[GameRules.RoundsPerGame];
            // Next's upper bound is exclusive, so max + 1 makes TargetMax itself reachable;
            // targets may repeat within a game.
            for (int i = 0; i < targets.Length; i++) targets[i] = _rng.Next(min, max + 1);

            return new GameSpec { Level = level, Mode = mode, Targets = targets, Quota = GameRules.ScaledQuota(level, mode) };
        }

        public List<GameSpec> GenerateBatch(int baseLevel, int gamesCount, DifficultyMode mode)
        {
            var specs = new List<GameSpec>();
            for (int i = 0; i < gamesCount; i++)
                specs.Add(Generate(baseLevel + i, mode));
            return specs;
        }
    }
}

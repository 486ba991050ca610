/*
 * Exercises the calculator game's core through its public types. ExpressionAnalyzer turns a raw
 * string into validity, value and shape facts. ScoreCalculator scores an expression against a
 * target or reports a rejection. GameSession walks a fixed target list round by round, and
 * LevelGenerator with GameRules builds those lists and quotas. Most tests build fresh objects, but
 * calls on one ScoreCalculator or GameSession share state across rounds, so the order of calls in
 * those tests matters. Parallel test execution is turned off for the whole assembly.
 */
using System.Linq;
using CalculatorGame.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ExpressionAnalyzerTests
{
    [Fact]
    public void NoOpCleanupRunsUntilStableAndKeepsTighterOperands()
    {
        // Cleanup drops the +0, the *1 and the brackets, leaving 5. Depth, signature and operator
        // flags describe the cleaned form, so none of them are set.
        var info = ExpressionAnalyzer.Analyze("(5+0)*1");
        Assert.True(info.Valid);
        Assert.Equal("5", info.Cleaned);
        Assert.Equal(0, info.Depth);
        Assert.Equal("", info.Signature);
        Assert.False(info.HasPlus);

        // The zero here is an operand of the tighter multiplication, so 5+0*3 is kept as written
        // and keeps both operators.
        info = ExpressionAnalyzer.Analyze("5+0*3");
        Assert.Equal("5+0*3", info.Cleaned);
        Assert.True(info.HasPlus && info.HasMultiply);
    }

    [Fact]
    public void DepthPrimesAndSignatureDescribeTheShape()
    {
        // The display symbols × and − are read as * and -, giving 3*(9-2) = 21 with two bracket
        // levels. The primes 3, 5 and 2 make three distinct primes.
        var info = ExpressionAnalyzer.Analyze("3×((4+5)−2)");
        Assert.Equal(21, info.Value);
        Assert.Equal(2, info.Depth);
        // Signatures use a fixed order rather than order of appearance: * before +, + before -,
        // then the brackets.
        Assert.Equal("*+-()", info.Signature);
        Assert.Equal(3, info.DistinctPrimes);

        // A repeated operand counts once: 7 and 7 are one prime, and 4 adds none.
        Assert.Equal(1, ExpressionAnalyzer.Analyze("7+7*4").DistinctPrimes);
        // Only one prime is counted, even though both 2.0 and 3 have whole values.
        Assert.Equal(1, ExpressionAnalyzer.Analyze("2.0+3").DistinctPrimes);
        // A trailing .0 still sets HasDecimal, although the value is whole.
        Assert.True(ExpressionAnalyzer.Analyze("5*1.0").HasDecimal);
    }

    [Fact]
    public void UnaryMinusBindsTightestAndCountsAsMinus()
    {
        // The leading minus is unary, so -5+8 is 3, and it still sets HasMinus and adds - to the
        // signature.
        var info = ExpressionAnalyzer.Analyze("-5+8");
        Assert.Equal(3, info.Value);
        Assert.True(info.HasMinus);
        Assert.Equal("+-", info.Signature);
        Assert.Equal(-6, ExpressionAnalyzer.Analyze("-2*3").Value);
        // Two stacked unary minuses cancel. Subtraction associates left, (8-3)-2 = 3, and -7%3
        // gives -1, which takes the sign of the dividend.
        Assert.Equal(5, ExpressionAnalyzer.Analyze("--5").Value);
        Assert.Equal(3, ExpressionAnalyzer.Analyze("8-3-2").Value);
        Assert.Equal(-1, ExpressionAnalyzer.Analyze("-7%3").Value);
    }

    [Fact]
    public void EachInvalidFormIsRejected()
    {
        // Covers blank input, leading, trailing or doubled operators, unbalanced brackets,
        // malformed numbers, division or modulo by zero, letters and a number directly before a
        // bracket. The raw string is the failure message.
        foreach (var raw in new[] { "", "  ", "+5", "5+", "5*+3", "(2+3", "2+3)", "1.2.3", ".", "5/0", "5%0", "2a", "2(3)" })
            Assert.False(ExpressionAnalyzer.Analyze(raw).Valid, raw);
    }
}

public class ScoreCalculatorTests
{
    [Fact]
    public void AFullBreakdownMultipliesDepthAndMode()
    {
        // (2+3)*2.6 = 13. The subtotal is 100+15+35+40+25 = 215, and the depth multiplier 1.5
        // times Normal's 1.5 gives 215 × 2.25 = 483.75.
        var result = new ScoreCalculator().Score("(2+3)*2.6", 13, DifficultyMode.Normal);
        Assert.True(result.Accepted);
        var s = result.Score;
        Assert.Equal((100, 15, 35, 40, 25), (s.Base, s.AdditivePoints, s.MultiplicativePoints, s.DecimalBonus, s.PrimeBonus));
        Assert.Equal(215, s.Subtotal);
        Assert.Equal(1.5f, s.Multiplier);
        Assert.Equal(1.5f, s.ModeMultiplier);
        Assert.Equal(483.75f, s.Total);
        // Modulo earns its own points, 60 for 7%4 = 3 on Easy.
        Assert.Equal(60, new ScoreCalculator().Score("7%4", 3, DifficultyMode.Easy).Score.ModuloPoints);
    }

    [Fact]
    public void EachRejectionIsReported()
    {
        var calc = new ScoreCalculator();
        Assert.Equal(RoundRejection.Empty, calc.Score("  ", 7, DifficultyMode.Normal).Rejection);
        // Thirteen characters exceed Hard's limit but not Normal's. The padded string is also
        // thirteen characters long but passes, so the outer spaces are not counted.
        Assert.Equal(RoundRejection.CharLimit, calc.Score("1+1+1+1+1+1+1", 7, DifficultyMode.Hard).Rejection);
        Assert.True(calc.Score(" 1+1+1+1+1+1 ", 6, DifficultyMode.Hard).Accepted);
        Assert.True(calc.Score("1+1+1+1+1+1+1", 7, DifficultyMode.Normal).Accepted);
        Assert.Equal(RoundRejection.Invalid, calc.Score("5+", 5, DifficultyMode.Normal).Rejection);
        Assert.Equal(RoundRejection.NoMatch, calc.Score("5", 6, DifficultyMode.Normal).Rejection);
    }

    [Fact]
    public void ARepeatedSignatureLosesTheDepthMultiplierWhereFatigueApplies()
    {
        // One calculator remembers earlier rounds. The unrelated 9 between the two same-shaped
        // expressions does not clear that memory. The repeat therefore loses its depth multiplier,
        // and its subtotal of 175 is scaled only by Normal's 1.5.
        var calc = new ScoreCalculator();
        Assert.False(calc.Score("(1+3)*2", 8, DifficultyMode.Normal).Score.FatigueTriggered);
        calc.Score("9", 4, DifficultyMode.Normal);
        var same = calc.Score("(5+1)*2", 12, DifficultyMode.Normal).Score;
        Assert.True(same.FatigueTriggered);
        Assert.Equal(1f, same.Multiplier);
        Assert.Equal(175 * 1.5f, same.Total);

        // On Easy the same pair of expressions is not penalised.
        var easy = new ScoreCalculator();
        easy.Score("(1+3)*2", 8, DifficultyMode.Easy);
        Assert.False(easy.Score("(5+1)*2", 12, DifficultyMode.Easy).Score.FatigueTriggered);
    }

    [Fact]
    public void TheTargetMatchesWithinOneMillionth()
    {
        // The product is accepted for target 3 despite floating-point error, while Matches(3) on
        // the returned expression is false.
        var result = new ScoreCalculator().Score("0.1*3*10", 3, DifficultyMode.Normal);
        Assert.True(result.Accepted);
        Assert.False(result.Expression.Matches(3));
    }
}

public class GameSessionTests
{
    /// <summary>
    /// Five targets, 5 to 9, at level 1 with a quota of 300. Each test gets a fresh spec.
    /// </summary>
    static GameSpec Spec(DifficultyMode mode) => new GameSpec { Level = 1, Mode = mode, Targets = new[] { 5, 6, 7, 8, 9 }, Quota = 300 };

    [Fact]
    public void RoundsAdvanceAndAMissCostsThePenaltyFlooredAtZero()
    {
        // On Normal, a hit on 5 adds 150 and a wrong value costs 100. A parse failure also ends
        // the round, and it floors the total at 0 rather than -50. Hits on 8 and 9 then reach
        // exactly the quota of 300. After the last round, CurrentTarget is 0 and further
        // submissions change nothing.
        var session = new GameSession(Spec(DifficultyMode.Normal));
        Assert.True(session.Submit("5").Accepted);
        Assert.Equal((1, 150f), (session.RoundIndex, session.TotalScore));
        session.Submit("1");
        Assert.Equal((2, 50f), (session.RoundIndex, session.TotalScore));
        session.Submit("1+");
        Assert.Equal((3, 0f), (session.RoundIndex, session.TotalScore));
        session.Submit("8");
        Assert.False(session.Passed);
        session.Submit("9");
        Assert.True(session.Finished);
        Assert.True(session.Passed);
        Assert.Equal(0, session.CurrentTarget);
        Assert.Equal(RoundRejection.None, session.Submit("9").Rejection);
        Assert.Equal(300f, session.TotalScore);
    }

    [Fact]
    public void EasysMistakeBufferReplaysTheRoundWithoutPenalty()
    {
        // On Easy a hit on 5 scores 200. The first miss is absorbed: the round index, the score
        // and the target 6 all stay as they were, and a later hit advances.
        var session = new GameSession(Spec(DifficultyMode.Easy));
        session.Submit("5");
        session.Submit("1");
        Assert.Equal((1, 200f, 6), (session.RoundIndex, session.TotalScore, session.CurrentTarget));
        Assert.True(session.Submit("6").Accepted);
        Assert.Equal(2, session.RoundIndex);
    }
}

public class LevelGeneratorTests
{
    [Fact]
    public void TargetsStayInTheLevelRangeAndASeedRepeatsThem()
    {
        // Level 0 is treated as level 1. The same seed gives identical targets for levels 0 and 1,
        // and Hard's level-one quota is 1561.
        var spec = new LevelGenerator(7).Generate(0, DifficultyMode.Hard);
        Assert.Equal(1, spec.Level);
        Assert.Equal(1561, spec.Quota);
        Assert.Equal(GameRules.RoundsPerGame, spec.Targets.Length);
        var generator = new LevelGenerator();
        // Across 200 unseeded level-1 Normal games, every target stays within 40 to 195.
        var targets = Enumerable.Range(0, 200).SelectMany(_ => generator.Generate(1, DifficultyMode.Normal).Targets);
        Assert.All(targets, t => Assert.InRange(t, 40, 195));
        Assert.Equal(new LevelGenerator(7).Generate(1, DifficultyMode.Hard).Targets, spec.Targets);
    }

    [Fact]
    public void GenerateBatchCountsLevelsUpFromTheBase()
    {
        // Base 3 with count 2 gives levels 3 and 4, each with the requested mode, its own scaled
        // quota and targets in that level's range.
        var specs = new LevelGenerator(1).GenerateBatch(3, 2, DifficultyMode.Easy);
        Assert.Equal(new[] { 3, 4 }, specs.Select(s => s.Level));
        Assert.All(specs, s => Assert.Equal(DifficultyMode.Easy, s.Mode));
        Assert.Equal(GameRules.ScaledQuota(4, DifficultyMode.Easy), specs[1].Quota);
        Assert.InRange(specs[1].Targets.Min(), GameRules.TargetMin(4), GameRules.TargetMax(4));
    }

    [Fact]
    public void LevelOneQuotasFollowTheModes()
    {
        // Scaling matches Normal at level 1, and BaseQuota gives the same value at level 11 as at
        // level 30.
        Assert.Equal(874, GameRules.ScaledQuota(1, DifficultyMode.Easy));
        Assert.Equal(1249, GameRules.ScaledQuota(1, DifficultyMode.Normal));
        Assert.Equal(1561, GameRules.ScaledQuota(1, DifficultyMode.Hard));
        Assert.Equal(1249, GameRules.ScaledQuota(1, DifficultyMode.Scaling));
        Assert.Equal(GameRules.BaseQuota(11), GameRules.BaseQuota(30));
    }

    [Fact]
    public void IsPrimeByTrialDivision()
    {
        // Only 2, 3 and 97 pass. Negatives, 0, 1, 9 and 91 (7×13) are rejected.
        Assert.Equal(new long[] { 2, 3, 97 }, new long[] { -7, 0, 1, 2, 3, 9, 91, 97 }.Where(GameRules.IsPrime));
    }
}

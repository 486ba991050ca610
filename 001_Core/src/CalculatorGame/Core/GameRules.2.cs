namespace CalculatorGame.Core
{
    /// <summary>
    /// Each round's settings are looked up from this through GameRules.Settings.
    /// </summary>
    public enum DifficultyMode
    {
        Easy,
        Medium,
        Hard,
        Scaling
    }

    public struct GameSpec
    {
        public int Level;
        public DifficultyMode Mode;
        public int[] Targets;
        public int Quota;
    }
}

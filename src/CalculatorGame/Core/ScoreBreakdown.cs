/*
 * Holds one round's score parts. The properties only sum stored fields, so Total is never derived
 * here and must be filled in separately.
 */
namespace CalculatorGame.Core
{
    /// <summary>Per-round score parts: points, bonuses, multipliers and total.</summary>
    public struct ScoreBreakdown
    {
        public int Base;
        public int AdditivePoints;
        public int MultiplicativePoints;
        public int ModuloPoints;
        public int DecimalBonus;
        public int PrimeBonus;
        public float Multiplier;
        public float ModeMultiplier;
        public bool FatigueTriggered;
        public float Total;

        public int OperatorPoints => AdditivePoints + MultiplicativePoints + ModuloPoints;
        public int Bonuses => DecimalBonus + PrimeBonus;
        /// <summary>
        /// Example: Base 100, AdditivePoints 15, MultiplicativePoints 35 and no bonuses give a
        /// Subtotal of 150.
        /// </summary>
        public int Subtotal => Base + OperatorPoints + Bonuses;
    }
}

namespace CalculatorGame.Core
{
    public struct ExpressionInfo
    {
        public bool Valid;
        /// <summary>
        /// Compared to the integer target within 1e-6.
        /// </summary>
        public double Value;
        public string Cleaned;
        /// <summary>
        /// Must match exactly between consecutive accepted answers to trigger template fatigue.
        /// </summary>
        public string Signature;

        public bool HasPlus;
        public bool HasMinus;
        public bool HasMultiply;
        public bool HasDivide;
        public bool HasModulo;
        public bool HasDecimal;
        public int DistinctPrimes;
        public int Depth;
    }
}

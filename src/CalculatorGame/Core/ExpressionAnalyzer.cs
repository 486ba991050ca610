using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CalculatorGame.Core
{
    /// <summary>
    /// One-pass structural analysis of a submitted expression. All expression
    /// parsing happens here so the calculator keys can stay dumb "insert
    /// character" buttons, and so the score formula has a single straight
    /// path to multiply through (no branching).
    /// </summary>
    public struct ExpressionInfo
    {
        /// <summary>False when the expression is structurally invalid (won't parse).</summary>
        public bool Valid;

        public bool HasPlus;
        public bool HasMinus;
        public bool HasMultiply;
        public bool HasDivide;
        public bool HasModulo;

        /// <summary>The raw input contains a decimal point anywhere - see
        /// GameRules.DecimalBonus</summary>
        public bool HasDecimal;

        /// <summary>Maximum parenthesis nesting depth. 0 = no parentheses.</summary>
        public int Depth;

        /// <summary>Count of DISTINCT integer operands satisfying GameRules.IsPrime
        /// after cleanup - see GameRules.PrimeBonus</summary>
        public int DistinctPrimes;

        /// <summary>The operator-type set as a short string in canonical order,
        /// e.g. "+-%", with "()" appended when the expression has parentheses;
        /// used as the hard-mode repeat-detection key (how you used it,
        /// independent of the exact numbers, so repeating the same formula
        /// shape with different digits still counts as a repeat).</summary>
        public string Signature;

        /// <summary>Expression with the no-op identity forms cleaned away
        /// (+0, -0, *1, /1, parentheses around a lone number) - what actually
        /// gets evaluated and is what should be shown in the post-round
        /// breakdown.</summary>
        public string Cleaned;

        /// <summary>
        /// Meaningful only when Valid. Matches uses exact double equality, so a result off by any
        /// rounding error misses an integer target.
        /// </summary>
        public double Value;

        /// <summary>True if the expression evaluates to exactly <paramref name="target"/>.</summary>
        public bool Matches(double target) => Valid && Value == target;
    }

    /// <summary>Parses and analyzes a calculator expression string. Accepts the
    /// calculator's own symbols (×, X, x, ÷, −, *, /, %, ()) and normalizes them
    /// internally.</summary>
    public static class ExpressionAnalyzer
    {
        public static ExpressionInfo Analyze(string raw)
        {
            var info = new ExpressionInfo { Valid = false };
            // Null, empty or whitespace-only input returns Valid false with every other field left
            // at its default.
            if (string.IsNullOrWhiteSpace(raw)) return info;

            // An unknown character or an unparsable literal also leaves all fields at their
            // defaults.
            if (!Tokenize(raw, out var tokens)) return info;

            // Identity-no-op cleanup (+0, -0, *1, /1) before anything else so
            // the win check, operator detection, depth, and rebuild all see the
            // same final expression rather than scoring one shape and displaying
            // another. Repeated because one removal can expose another ((x+0)*1).
            CleanNoOps(tokens);

            // Read from the raw text, not the cleaned tokens, so a decimal removed by cleanup
            // ("5*1.0") still sets this flag.
            info.HasDecimal  = raw.IndexOf('.') >= 0;
            // Measured after cleanup, so "(5)+2" has depth 0 because the lone-number parentheses
            // are stripped.
            info.Depth       = MaxDepth(tokens);
            info.DistinctPrimes = CountDistinctPrimes(tokens);
            info.Signature   = BuildSignature(tokens, info.Depth > 0);
            info.Cleaned     = Rebuild(tokens);

            // Unary minus is still a '-' token here, so "-5" sets HasMinus and puts '-' in the
            // signature.
            foreach (var t in tokens)
            {
                if (t.Kind != Kind.Op) continue;
                switch (t.Op)
                {
                    case '+': info.HasPlus = true;     break;
                    case '-': info.HasMinus = true;    break;
                    case '*': info.HasMultiply = true; break;
                    case '/': info.HasDivide = true;   break;
                    case '%': info.HasModulo = true;   break;
                }
            }

            // The fields above are filled even when evaluation fails; only Valid and Value depend
            // on it.
            if (TryEvaluate(tokens, out double val))
            {
                info.Value = val;
                info.Valid = true;
            }
            return info;
        }

        // ---- tokenizer -------------------------------------------------------

        private enum Kind { Number, Op, LParen, RParen }

        private struct Token
        {
            public Kind Kind;
            public char Op;          // '+', '-', '*', '/', '%', '_' (unary minus)
            public double Value;     // numbers always parsed into double for eval
            public bool IsInteger;   // true if the source literal had no '.' - the
                                     //   only numbers IsPrime is ever checked against
            public long IntValue;    // valid only when IsInteger; avoids re-parsing
                                     //   the literal as a double (precision loss on
                                     //   very large integers) for the prime check
            public bool HasDot;      // number literal contained a decimal point
        }

        private static bool Tokenize(string s, out List<Token> tokens)
        {
            tokens = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }

                if (char.IsDigit(c) || c == '.')
                {
                    int start = i;
                    bool dot = false;
                    // A literal takes at most one dot, so "1.2.3" splits into 1.2 and .3, two
                    // adjacent numbers that the evaluator rejects.
                    while (i < s.Length && (char.IsDigit(s[i]) || (s[i] == '.' && !dot)))
                    {
                        if (s[i] == '.') dot = true;
                        i++;
                    }
                    string lit = s.Substring(start, i - start);
                    // A lone "." fails to parse and makes the whole expression invalid.
                    if (!double.TryParse(lit, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        return false;
                    // A digit run too large for long still parses as a double but is not an
                    // integer, so it never counts as a prime.
                    bool isInt = !dot && long.TryParse(lit, out _);
                    tokens.Add(new Token { Kind = Kind.Number, Value = v, HasDot = dot, IsInteger = isInt, IntValue = isInt ? long.Parse(lit, CultureInfo.InvariantCulture) : 0 });
                    continue;
                }

                char norm;
                switch (c)
                {
                    case '+': norm = '+'; break;
                    case '-': case '−': norm = '-'; break;
                    case '*': case 'X': case 'x': case '×': norm = '*'; break;
                    case '/': case '÷': norm = '/'; break;
                    case '%': norm = '%'; break;
                    case '(': tokens.Add(new Token { Kind = Kind.LParen }); i++; continue;
                    case ')': tokens.Add(new Token { Kind = Kind.RParen }); i++; continue;
                    default: return false; // unknown char - invalid
                }
                tokens.Add(new Token { Kind = Kind.Op, Op = norm });
                i++;
            }
            return true;
        }

        // ---- analysis helpers ------------------------------------------------

        private static void CleanNoOps(List<Token> tokens)
        {
            // Repeat until stable: one pass catches (x op NoOp); a second can
            // still find ((x op NoOp)). Matching is by value deliberately -
            // +/-0.0 and *1.0 still count as the no-op op form the player wrote.
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = 0; i + 1 < tokens.Count; i++)
                {
                    if (tokens[i].Kind != Kind.Op) continue;
                    if (tokens[i + 1].Kind != Kind.Number) continue;
                    char op = tokens[i].Op;
                    double v = tokens[i + 1].Value;
                    bool noop = ((op == '+' || op == '-') && v == 0)
                             || ((op == '*' || op == '/') && v == 1);
                    // Only a binary op whose operand isn't taken by a tighter op
                    // that follows ("5+0*3" stays 5, "-0+5" keeps its unary minus).
                    bool binary = i > 0 && (tokens[i - 1].Kind == Kind.Number || tokens[i - 1].Kind == Kind.RParen);
                    bool boundTighter = i + 2 < tokens.Count && tokens[i + 2].Kind == Kind.Op && Prec(tokens[i + 2].Op) > Prec(op);
                    if (noop && binary && !boundTighter)
                    {
                        // The operand is removed before the operator so that index i still points
                        // at the operator.
                        tokens.RemoveAt(i + 1);
                        tokens.RemoveAt(i);
                        changed = true;
                        // The scan restarts after every removal because the list shifted; the loop
                        // ends only when a full sweep removes nothing.
                        break;
                    }
                }
                // Parentheses are stripped only once no operator no-op remains, and then no-ops
                // are checked again: "(5+0)*1" becomes "(5)*1", then "(5)", then "5".
                if (changed) continue;
                for (int i = 0; i + 2 < tokens.Count; i++)
                {
                    // Also strip parentheses around a lone number: "(5)" -> "5".
                    if (tokens[i].Kind != Kind.LParen) continue;
                    if (tokens[i + 1].Kind != Kind.Number) continue;
                    if (tokens[i + 2].Kind != Kind.RParen) continue;
                    tokens.RemoveAt(i + 2);
                    tokens.RemoveAt(i);
                    changed = true;
                    break;
                }
            }
        }

        private static int MaxDepth(List<Token> tokens)
        {
            int d = 0, max = 0;
            foreach (var t in tokens)
            {
                // An unmatched ')' does not drive depth below zero; the evaluator rejects that
                // input later.
                if (t.Kind == Kind.LParen) { d++; if (d > max) max = d; }
                else if (t.Kind == Kind.RParen && d > 0) d--;
            }
            return max;
        }

        private static int CountDistinctPrimes(List<Token> tokens)
        {
            var primes = new HashSet<long>();
            foreach (var t in tokens)
            {
                // Only integer literals count, and each prime counts once: "7+7*4" has one
                // distinct prime, and "2.0" is never checked.
                if (t.Kind != Kind.Number || !t.IsInteger) continue;
                if (GameRules.IsPrime(t.IntValue)) primes.Add(t.IntValue);
            }
            return primes.Count;
        }

        private static string BuildSignature(List<Token> tokens, bool hasParens)
        {
            // SortedSet orders by character code (% * + - /), so "3*(4+5)" gives "*+()".
            var ops = new SortedSet<char>();
            foreach (var t in tokens)
                if (t.Kind == Kind.Op) ops.Add(t.Op);

            var sb = new StringBuilder();
            foreach (var op in ops) sb.Append(op);
            if (hasParens) sb.Append("()");
            return sb.ToString();
        }

        private static string Rebuild(List<Token> tokens)
        {
            var sb = new StringBuilder();
            foreach (var t in tokens)
            {
                switch (t.Kind)
                {
                    // Numbers are re-printed from their parsed value, so "007" shows as 7 and
                    // "5.0" as 5; symbols appear in normalised form and whitespace is gone.
                    case Kind.Number: sb.Append(t.Value.ToString(CultureInfo.InvariantCulture)); break;
                    case Kind.Op:     sb.Append(t.Op); break;
                    case Kind.LParen: sb.Append('('); break;
                    case Kind.RParen: sb.Append(')'); break;
                }
            }
            return sb.ToString();
        }

        // ---- evaluator (Shunting-yard -> RPN -> eval), supports unary minus ----

        private static bool TryEvaluate(List<Token> tokens, out double result)
        {
            result = 0;
            var output = new List<Token>();
            var stack = new Stack<Token>();
            bool prevUnaryPossible = true; // at start, or right after a binary op/(

            foreach (var t in tokens)
            {
                switch (t.Kind)
                {
                    case Kind.Number:
                        output.Add(t);
                        prevUnaryPossible = false;
                        break;

                    case Kind.Op:
                    {
                        bool unary = prevUnaryPossible && t.Op == '-';
                        // A leading operator other than '-' ("+5", "5*+3", "(*2") is rejected,
                        // because only minus can be unary.
                        if (prevUnaryPossible && t.Op != '-') return false;
                        var cur = t;
                        if (unary) cur.Op = '_';
                        // Equal precedence pops for binary operators, which makes them
                        // left-associative ("8-3-2" = 3); a unary minus never pops another unary
                        // minus, so "--5" nests.
                        while (stack.Count > 0 && stack.Peek().Kind == Kind.Op &&
                               ((Prec(stack.Peek().Op) > Prec(cur.Op)) ||
                                (Prec(stack.Peek().Op) == Prec(cur.Op) && cur.Op != '_')))
                            output.Add(stack.Pop());
                        stack.Push(cur);
                        prevUnaryPossible = true;
                        break;
                    }

                    case Kind.LParen:
                        stack.Push(t);
                        prevUnaryPossible = true;
                        break;

                    case Kind.RParen:
                        while (stack.Count > 0 && stack.Peek().Kind != Kind.LParen)
                            output.Add(stack.Pop());
                        if (stack.Count == 0) return false; // unmatched )
                        stack.Pop();
                        prevUnaryPossible = false;
                        break;
                }
            }
            while (stack.Count > 0)
            {
                if (stack.Peek().Kind == Kind.LParen) return false; // unmatched (
                output.Add(stack.Pop());
            }

            var evalStack = new Stack<double>();
            foreach (var t in output)
            {
                if (t.Kind == Kind.Number) { evalStack.Push(t.Value); continue; }

                if (t.Op == '_')
                {
                    if (evalStack.Count < 1) return false;
                    // Unary minus binds tighter than every binary operator, so "-2*3" negates 2
                    // before multiplying.
                    evalStack.Push(-evalStack.Pop());
                    continue;
                }

                if (evalStack.Count < 2) return false;
                double b = evalStack.Pop(), a = evalStack.Pop();
                switch (t.Op)
                {
                    case '+': evalStack.Push(a + b); break;
                    case '-': evalStack.Push(a - b); break;
                    case '*': evalStack.Push(a * b); break;
                    case '/': if (b == 0) return false; evalStack.Push(a / b); break;
                    // The C# remainder on doubles takes the dividend's sign: "-7%3" gives -1.
                    case '%': if (b == 0) return false; evalStack.Push(a % b); break;
                    default: return false;
                }
            }

            // Leftover operands mean two numbers touched, as in "2(3)", which becomes 2 3 after
            // cleanup.
            if (evalStack.Count != 1) return false;
            result = evalStack.Pop();
            // Overflow, such as a very long multiplication, reaches infinity and is rejected like
            // a division by zero.
            return !double.IsNaN(result) && !double.IsInfinity(result);
        }

        private static int Prec(char op)
        {
            switch (op)
            {
                case '_': return 3;             // unary minus - highest
                case '*': case '/': case '%':   // same tier - equal precedence
                    return 2;
                default:                        // '+', '-'
                    return 1;
            }
        }
    }
}

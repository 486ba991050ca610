using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

// Makes the scene's Calculator actually work.
//
// It builds an expression as you press buttons and evaluates it with correct operator precedence
// and parentheses when you hit '='. Every button can also be driven from the keyboard (digits,
// + - * /, Enter/=, Backspace, Delete/Esc, shift+9 / shift+0 for parentheses, shift+5 for %).
//
// ─── How the buttons are wired ────────────────────────────────────────────────────────────────
// Put this script on any active GameObject in the scene. No Inspector wiring required: on Start it
//   • finds the display (the object named ResultText) if none was assigned, and
//   • discovers every Button under the "Buttons" group and wires it by reading the button's
//     LABEL (the child TMP_Text / Text, else the button's name) — "7" → digit 7, "+" → add,
//     "−" → subtract, "×"/"x" → multiply, "÷"/"/" → divide, "=" → equals, "C"/"Clear"/"AC" → clear,
//     "<"/"Del"/"Back"/"⌫" → backspace, "%" → percent, "," / "." → decimal, "(" / ")" → parentheses.
// Anything it can't map is logged as a warning (button name + its label) instead of silently
// doing nothing.
//
// ─── Game mode ────────────────────────────────────────────────────────────────────────────────
// With submitOnEquals on, '=' raises ExpressionSubmitted with the current expression instead of
// evaluating it locally.

public class Calculator : MonoBehaviour
{
    [Header("References (auto-found if left empty)")]
    [Tooltip("The TMP text that shows the current expression / result (ResultText).")]
    [SerializeField] private TMP_Text displayText;
    [Tooltip("Parent that contains all the button GameObjects (the 'Buttons' object).")]
    [SerializeField] private Transform buttonsRoot;

    [Header("Options")]
    [Tooltip("Max characters kept in the expression (0 = unlimited).")]
    [SerializeField] private int maxLength = 0;

    [Header("Game Mode")]
    [Tooltip("When on, '=' submits the expression (via ExpressionSubmitted) instead of evaluating locally.")]
    [SerializeField] private bool submitOnEquals = false;
    [Tooltip("Text shown when the display is empty.")]
    [SerializeField] private string emptyText = "0";
    [Tooltip("Also accept input from a physical keyboard / numpad.")]
    [SerializeField] private bool enableKeyboard = true;

    private bool _showingResult;   // after a result, the display holds it and a new digit starts fresh
    private string _expression = ""; // the expression being built ON the display

    /// <summary>
    /// The expression stores × and ÷ as the Unicode signs, and the tokenizer accepts only these
    /// four operator characters. Keys and labels for '*' and '/' are therefore mapped to Mul and
    /// Div before anything reaches _expression.
    /// </summary>
    private const char Add = '+', Sub = '-', Mul = '×', Div = '÷', Dot = '.';

    // Keyboard cache — rebuilt if the active keyboard changes.
    private Keyboard _kb;
    private KeyControl[] _digitRow, _numpad;

    /// <summary>The live expression (built on the display). Game mode reads this.</summary>
    public string CurrentExpression => _expression;

    /// <summary>Raised when the player presses "=" while game mode is on.</summary>
    public event Action<string> ExpressionSubmitted;

    private void Start()
    {
        // 1) Find the display if it wasn't provided: the object named "ResultText".
        if (displayText == null)
        {
            // GameObject.Find only returns active objects. If nothing is found, displayText stays
            // null and Refresh skips its write.
            var namedDisplay = GameObject.Find("ResultText");
            if (namedDisplay != null) displayText = namedDisplay.GetComponent<TMP_Text>();
        }

        // 2) Find the button group if it wasn't provided: an object named "Buttons", else this object.
        if (buttonsRoot == null)
        {
            var buttonsGroup = GameObject.Find("Buttons");
            // Without a "Buttons" object, buttons anywhere under this object are wired.
            buttonsRoot = buttonsGroup != null ? buttonsGroup.transform : transform;
        }

        WireButtons();
        // Shows emptyText until the first input.
        Refresh();
    }

    // ─── Keyboard input ──────────────────────────────────────────────────────────────────────────

    private void Update()
    {
        if (enableKeyboard) HandleKeyboard();
    }

    private void HandleKeyboard()
    {
        // Keyboard.current is compared by reference, so the key arrays are rebuilt when the
        // keyboard changes and cleared when there is none.
        if (_kb != Keyboard.current) CacheKeys();
        if (_kb == null) return;

        bool shift = _kb.leftShiftKey.isPressed || _kb.rightShiftKey.isPressed;
        for (int i = 0; i < 10; i++)
        {
            if (_numpad[i].wasPressedThisFrame) InputDigit((char)('0' + i));
            if (_digitRow[i].wasPressedThisFrame)
            {
                // These shortcuts follow the shifted symbols of a US layout and are matched by key
                // position.
                if (shift)
                {
                    switch (i)
                    {
                        case 9: InputParen('('); break;   // shift+9
                        case 0: InputParen(')'); break;   // shift+0
                        case 5: Percent(); break;         // shift+5
                        case 8: InputOperator(Mul); break;// shift+8
                        default: InputDigit((char)('0' + i)); break; // other shifted digits still type the digit
                    }
                }
                else InputDigit((char)('0' + i));
            }
        }

        if (_kb.numpadPlusKey.wasPressedThisFrame) InputOperator(Add);
        // Shifted minus and slash are excluded because shift turns them into other symbols.
        if (_kb.numpadMinusKey.wasPressedThisFrame || (_kb.minusKey.wasPressedThisFrame && !shift)) InputOperator(Sub);
        if (_kb.numpadMultiplyKey.wasPressedThisFrame) InputOperator(Mul);
        if (_kb.numpadDivideKey.wasPressedThisFrame || (_kb.slashKey.wasPressedThisFrame && !shift)) InputOperator(Div);
        // Shift+'=' gives '+' on a US layout, while the plain key evaluates.
        if (_kb.equalsKey.wasPressedThisFrame) { if (shift) InputOperator(Add); else Evaluate(); }

        if (_kb.enterKey.wasPressedThisFrame || _kb.numpadEnterKey.wasPressedThisFrame) Evaluate();

        if (_kb.periodKey.wasPressedThisFrame || _kb.numpadPeriodKey.wasPressedThisFrame || _kb.commaKey.wasPressedThisFrame)
            InputDecimal();

        if (_kb.backspaceKey.wasPressedThisFrame) Delete();
        if (_kb.deleteKey.wasPressedThisFrame || _kb.escapeKey.wasPressedThisFrame) Clear();

        // Any keyboard input counts as "a click" (it isn't routed through Button.onClick, so the
        // click sound wouldn't otherwise play).
        bool inputPressed = _kb.numpadPlusKey.wasPressedThisFrame || _kb.numpadMinusKey.wasPressedThisFrame
                         || (_kb.minusKey.wasPressedThisFrame && !shift)
                         || _kb.numpadMultiplyKey.wasPressedThisFrame || _kb.numpadDivideKey.wasPressedThisFrame
                         || (_kb.slashKey.wasPressedThisFrame && !shift)
                         || _kb.equalsKey.wasPressedThisFrame || _kb.enterKey.wasPressedThisFrame || _kb.numpadEnterKey.wasPressedThisFrame
                         || _kb.periodKey.wasPressedThisFrame || _kb.numpadPeriodKey.wasPressedThisFrame || _kb.commaKey.wasPressedThisFrame
                         || _kb.backspaceKey.wasPressedThisFrame || _kb.deleteKey.wasPressedThisFrame || _kb.escapeKey.wasPressedThisFrame;
        // Digits are checked only when no other key matched. The click plays at most once per
        // frame, however many keys were pressed. This list must mirror the handlers above, or that
        // key's input stays silent.
        for (int i = 0; !inputPressed && i < 10; i++)
            inputPressed = _numpad[i].wasPressedThisFrame || _digitRow[i].wasPressedThisFrame;
        if (inputPressed) Click();
    }

    private void CacheKeys()
    {
        _kb = Keyboard.current;
        if (_kb == null) { _digitRow = null; _numpad = null; return; }
        _digitRow = new KeyControl[] { _kb.digit0Key, _kb.digit1Key, _kb.digit2Key, _kb.digit3Key, _kb.digit4Key,
                                       _kb.digit5Key, _kb.digit6Key, _kb.digit7Key, _kb.digit8Key, _kb.digit9Key };
        _numpad = new KeyControl[] { _kb.numpad0Key, _kb.numpad1Key, _kb.numpad2Key, _kb.numpad3Key, _kb.numpad4Key,
                                     _kb.numpad5Key, _kb.numpad6Key, _kb.numpad7Key, _kb.numpad8Key, _kb.numpad9Key };
    }

    // ─── Auto-wiring ─────────────────────────────────────────────────────────────────────────────

    private void WireButtons()
    {
        // Passing true includes inactive buttons, so buttons hidden at Start are wired too.
        var buttons = buttonsRoot.GetComponentsInChildren<UnityEngine.UI.Button>(true);
        int mapped = 0, skipped = 0;
        foreach (var btn in buttons)
        {
            string label = ReadLabel(btn);
            if (!TryMapLabel(label, out Action action))
            {
                Debug.LogWarning($"[Calculator] Couldn't map button '{btn.name}' (label: '{label}'). Rename its label or wire it manually.", btn);
                skipped++;
                continue;
            }
            // The click sound plays before the action. This listener is added next to any
            // listeners already set in the Inspector.
            btn.onClick.AddListener(() => { Click(); action(); });
            mapped++;
        }
        Debug.Log($"[Calculator] Wired {mapped} buttons" + (skipped > 0 ? $", skipped {skipped}." : "."));
    }

    // Player feedback — plays the click sound when an AudioManager exists in the scene.
    private void Click()
    {
        if (AudioManager.Instance != null) AudioManager.Instance.PlayClick();
    }

    // The button's label: its child TMP_Text, else a legacy Text, else the button's own name.
    private static string ReadLabel(UnityEngine.UI.Button button)
    {
        // Passing true searches inactive children as well. A blank label falls through to the next
        // source.
        var tmpLabel = button.GetComponentInChildren<TMP_Text>(true);
        if (tmpLabel != null && !string.IsNullOrWhiteSpace(tmpLabel.text)) return tmpLabel.text.Trim();
        var legacyLabel = button.GetComponentInChildren<Text>(true);
        if (legacyLabel != null && !string.IsNullOrWhiteSpace(legacyLabel.text)) return legacyLabel.text.Trim();
        return button.name;
    }

    // Maps a label to the calculator action it stands for.
    private bool TryMapLabel(string raw, out Action action)
    {
        action = null;
        if (string.IsNullOrEmpty(raw)) return false;
        string label = raw.Trim();
        string lower = label.ToLowerInvariant();

        if (label.Length == 1 && char.IsDigit(label[0]))
        {
            char digit = label[0];
            action = () => InputDigit(digit);
            return true;
        }

        // Matching uses the lower-cased label, so "C", "AC" and "X" hit the lower-case cases. "−"
        // is the Unicode minus sign.
        switch (lower)
        {
            case "+": case "plus": case "add":
                action = () => InputOperator(Add); return true;
            case "-": case "−": case "minus": case "subtract": case "sub":
                action = () => InputOperator(Sub); return true;
            case "×": case "x": case "*": case "times": case "multiply": case "mul":
                action = () => InputOperator(Mul); return true;
            case "÷": case "/": case "divide": case "div":
                action = () => InputOperator(Div); return true;
            case ",": case ".": case "komma": case "comma": case "decimal": case "dot": case "point":
                action = InputDecimal; return true;
            case "=": case "equal": case "equals": case "enter":
                action = Evaluate; return true;
            case "c": case "clear": case "ac":
                action = Clear; return true;
            case "del": case "delete": case "back": case "backspace": case "⌫": case "<":
                action = Delete; return true;
            case "%": case "percent": case "procent": case "prozent":
                action = Percent; return true;
            case "(": case "open": case "lparen": case "⟨": case "〈":
                action = () => InputParen('('); return true;
            case ")": case "close": case "rparen": case "⟩": case "〉":
                action = () => InputParen(')'); return true;
        }

        // Names such as "Digit7": the first digit in the label.
        if (lower.Contains("digit"))
        {
            // Only the first digit counts, so "Digit12" wires digit 1.
            foreach (char ch in label)
            {
                if (char.IsDigit(ch))
                {
                    char digit = ch;
                    action = () => InputDigit(digit);
                    return true;
                }
            }
        }

        // Substring matches run only after the exact cases above. A name like "BtnPlus" still maps
        // to add, and a name holding several of these words takes the first match in this order.
        if (lower.Contains("plus")) { action = () => InputOperator(Add); return true; }
        if (lower.Contains("minus")) { action = () => InputOperator(Sub); return true; }
        if (lower.Contains("multiply") || lower.Contains("times")) { action = () => InputOperator(Mul); return true; }
        if (lower.Contains("divide")) { action = () => InputOperator(Div); return true; }
        if (lower.Contains("equal")) { action = Evaluate; return true; }
        return false;
    }

    // ─── Operations ──────────────────────────────────────────────────────────────────────────────

    private void InputDigit(char d)
    {
        // The reset comes before the length check, so a digit typed after a long result is not
        // blocked by it.
        if (_showingResult) { _expression = ""; _showingResult = false; }   // a fresh number after a result starts over
        if (AtLimit()) { return; }
        _expression += d;
        Refresh();
    }

    private void InputOperator(char op)
    {
        _showingResult = false;
        if (_expression.Length == 0)
        {
            // Starting with '-' makes the first number negative (e.g. -3 + 2); otherwise nothing to do.
            if (op == Sub) { _expression = "-"; Refresh(); }
            return;
        }
        char last = _expression[_expression.Length - 1];
        // A second operator replaces the trailing one: "5+" followed by × gives "5×".
        if (IsOperator(last)) { _expression = _expression.Substring(0, _expression.Length - 1) + op; }
        else if (last == '(') { if (op == Sub && !AtLimit()) _expression += op; }
        else if (!AtLimit()) _expression += op;
        Refresh();
    }

    private void InputDecimal()
    {
        if (_showingResult) { _expression = ""; _showingResult = false; }
        if (AtLimit()) { return; }
        // Don't allow two decimal points in the same number.
        for (int i = _expression.Length - 1; i >= 0; i--)
        {
            char c = _expression[i];
            if (c == Dot) { return; }
            if (!char.IsDigit(c)) break;     // reached the start of the current number
        }
        // A number can't start with the bare decimal point — write "0.5", not ".5".
        if (_expression.Length == 0 || IsOperator(_expression[_expression.Length - 1]) || _expression[_expression.Length - 1] == '(') _expression += "0";
        _expression += Dot;
        Refresh();
    }

    // '(' inserts a missing multiply after a digit or ')'; ')' is ignored with nothing to close
    // or right after an operator / '('.
    private void InputParen(char paren)
    {
        _showingResult = false;
        if (AtLimit()) { return; }
        if (paren == '(')
        {
            if (_expression.Length > 0)
            {
                char last = _expression[_expression.Length - 1];
                // A missing multiply is inserted here: "2" followed by '(' gives "2×(".
                if (char.IsDigit(last) || last == ')') _expression += Mul;
            }
            _expression += "(";
        }
        else
        {
            if (CountOpenParens() <= 0) { return; }
            char last = _expression.Length > 0 ? _expression[_expression.Length - 1] : '\0';
            // A ')' straight after '(' or an operator would close an empty or incomplete group, so
            // it is ignored.
            if (last == '(' || IsOperator(last)) { return; }
            _expression += ")";
        }
        Refresh();
    }

    // Appends '%' after a number, ')' or '.'.
    private void Percent()
    {
        if (_expression.Length == 0 || AtLimit()) { return; }
        char last = _expression[_expression.Length - 1];
        if (char.IsDigit(last) || last == ')' || last == Dot) _expression += "%";
        Refresh();
    }

    // Removes the last character of the expression.
    private void Delete()
    {
        _showingResult = false;
        if (_expression.Length > 0) _expression = _expression.Substring(0, _expression.Length - 1);
        Refresh();
    }

    private void Clear()
    {
        _expression = "";
        _showingResult = false;
        Refresh();
    }

    /// <summary>Clears the expression from outside, to start this calculator clean.</summary>
    public void ClearExpression()
    {
        Clear();
    }

    /// <summary>Toggle game mode (game start/end).</summary>
    public void SetGameMode(bool on) => submitOnEquals = on;

    /// <summary>Show a one-line message on the display.</summary>
    public void ShowMessage(string message)
    {
        _expression = ""; _showingResult = true;        // so the next digit starts a fresh line
        if (displayText != null) displayText.text = message;
    }

    private void Evaluate()
    {
        // An empty expression does nothing, and in game mode nothing is submitted.
        if (_expression.Length == 0) { return; }

        if (submitOnEquals)
        {
            // The expression goes out as typed, with '×' and '÷' as operator characters. It is
            // neither evaluated nor cleared here.
            ExpressionSubmitted?.Invoke(_expression);
            return;
        }

        try
        {
            double result = Evaluator.Eval(_expression);
            // The result becomes the new expression. An operator continues from it (5, then "+2",
            // gives "5+2"), while a digit or decimal point starts over.
            _expression = FormatNumber(result);
            _showingResult = true;
        }
        catch (Exception)
        {
            if (displayText != null) displayText.text = "Error";      // shown until the next input
            // Refresh is skipped so "Error" stays visible. The empty expression with
            // _showingResult set makes the next digit start a fresh line.
            _expression = ""; _showingResult = true;
            return;
        }
        Refresh();
    }

    private void Refresh()
    {
        if (displayText != null) displayText.text = _expression.Length == 0 ? emptyText : _expression;
    }

    // ─── Helpers ─────────────────────────────────────────────────────────────────────────────────

    private bool AtLimit() => maxLength > 0 && _expression.Length >= maxLength;

    /// <summary>
    /// A positive result means unclosed '(' remain. InputParen refuses a ')' unless this is above
    /// zero.
    /// </summary>
    private int CountOpenParens()
    {
        int depth = 0;
        foreach (char c in _expression) { if (c == '(') depth++; else if (c == ')') depth--; }
        return depth;
    }

    private static bool IsOperator(char c) => c == Add || c == Sub || c == Mul || c == Div;

    private static string FormatNumber(double value)
    {
        // NaN and Infinity, for example from an overflowing product, are thrown so that Evaluate's
        // catch shows Error instead of formatting them.
        if (double.IsNaN(value) || double.IsInfinity(value)) throw new DivideByZeroException();
        // 0.1+0.2 evaluates to 0.30000000000000004, and rounding to 10 places turns it into 0.3.
        double rounded = Math.Round(value, 10);                         // strip accumulated floating-point error
        // The '#' places drop trailing zeros (2.50 → "2.5", 4.0 → "4"). The invariant culture
        // always writes '.', so the result tokenizes again when the player keeps calculating.
        return rounded.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture);
    }

    // ─── Tiny expression evaluator (shunting-yard + RPN) ─────────────────────────────────────────
    // Standard precedence: multiply, divide, then add, subtract — with parentheses, a leading/embedded
    // minus on a number, and a postfix % (10% = 0.1, so "200+50%" = 200.5).

    private static class Evaluator
    {
        private enum TokType { Number, Op, LParen, RParen, UnaryMinus, Percent }
        private struct Token { public TokType Type; public double Number; public char Op; }

        public static double Eval(string expr) => EvalRpn(ToRpn(Tokenize(expr)));

        private static List<Token> Tokenize(string expr)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < expr.Length)
            {
                char c = expr[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (char.IsDigit(c) || c == Dot)
                {
                    int start = i; bool seenDot = false;
                    // A second '.' ends the number, and the next pass starts a new number at that
                    // dot.
                    while (i < expr.Length && (char.IsDigit(expr[i]) || (expr[i] == Dot && !seenDot)))
                    { if (expr[i] == Dot) seenDot = true; i++; }
                    string text = expr.Substring(start, i - start);
                    // The invariant culture keeps '.' as the decimal separator whatever the system
                    // locale is.
                    tokens.Add(new Token { Type = TokType.Number, Number = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture) });
                    continue;
                }
                switch (c)
                {
                    case '(': tokens.Add(new Token { Type = TokType.LParen }); break;
                    case ')': tokens.Add(new Token { Type = TokType.RParen }); break;
                    case '%': tokens.Add(new Token { Type = TokType.Percent }); break;
                    case Add: case Mul: case Div: tokens.Add(new Token { Type = TokType.Op, Op = c }); break;
                    case Sub:
                        // A '-' is a sign, not a subtraction, at the start, after an operator,
                        // after '(' or after another sign. So "5-(-3)" and "--3" both parse.
                        bool unary = tokens.Count == 0 || tokens[tokens.Count - 1].Type == TokType.Op
                                  || tokens[tokens.Count - 1].Type == TokType.LParen || tokens[tokens.Count - 1].Type == TokType.UnaryMinus;
                        tokens.Add(new Token { Type = unary ? TokType.UnaryMinus : TokType.Op, Op = Sub });
                        break;
                    // Any other character raises, and Evaluate shows that as Error.
                    default: throw new System.FormatException($"Unexpected character '{c}'");
                }
                i++;
            }
            return tokens;
        }

        /// <summary>
        /// Unary minus ranks 3, × and ÷ rank 2, + and − rank 1. Every other token ranks 0 and never
        /// meets this comparison, because '(' stops the pop loop and % never goes on the stack.
        /// </summary>
        private static int Precedence(Token t) => t.Type == TokType.UnaryMinus ? 3 : (t.Type != TokType.Op ? 0 : (t.Op == Mul || t.Op == Div ? 2 : 1));

        private static List<Token> ToRpn(List<Token> tokens)
        {
            var output = new List<Token>(); var ops = new Stack<Token>();
            foreach (var t in tokens)
            {
                switch (t.Type)
                {
                    case TokType.Number: output.Add(t); break;
                    case TokType.Percent: output.Add(t); break;     // postfix: straight to the queue, binds tighter than unary '-'
                    // Unary minus is pushed without popping anything, so it applies after the
                    // whole operand that follows, including its %: "-50%" gives -0.5 and "2×-3"
                    // gives -6.
                    case TokType.UnaryMinus: ops.Push(t); break;
                    case TokType.Op:
                        while (ops.Count > 0 && ops.Peek().Type != TokType.LParen && Precedence(ops.Peek()) >= Precedence(t)) output.Add(ops.Pop());
                        ops.Push(t); break;
                    case TokType.LParen: ops.Push(t); break;
                    case TokType.RParen:
                        while (ops.Count > 0 && ops.Peek().Type != TokType.LParen) output.Add(ops.Pop());
                        if (ops.Count == 0) throw new System.FormatException("Mismatched parentheses");
                        ops.Pop(); break;
                }
            }
            // Every '(' must be closed before '='. One still on the stack here raises, and
            // Evaluate shows that as Error.
            while (ops.Count > 0) { var t = ops.Pop(); if (t.Type == TokType.LParen) throw new System.FormatException("Mismatched parentheses"); output.Add(t); }
            return output;
        }

        private static double EvalRpn(List<Token> rpn)
        {
            var stack = new Stack<double>();
            foreach (var t in rpn)
            {
                switch (t.Type)
                {
                    case TokType.Number: stack.Push(t.Number); break;
                    case TokType.Percent:
                        if (stack.Count < 1) throw new System.FormatException("Bad expression");
                        stack.Push(stack.Pop() / 100.0); break;          // 200% = 2
                    case TokType.UnaryMinus:
                        if (stack.Count < 1) throw new System.FormatException("Bad expression");
                        stack.Push(-stack.Pop()); break;
                    case TokType.Op:
                        if (stack.Count < 2) throw new System.FormatException("Bad expression");
                        // b is popped first, so for "8÷2" a is 8 and b is 2.
                        double b = stack.Pop(), a = stack.Pop();
                        stack.Push(Apply(a, b, t.Op)); break;
                }
            }
            // Exactly one value must remain. "1.2.3" tokenizes as 1.2 and .3 with no operator
            // between them, leaves two values and fails here.
            if (stack.Count != 1) throw new System.FormatException("Bad expression");
            return stack.Pop();
        }

        private static double Apply(double a, double b, char op)
        {
            switch (op)
            {
                case Add: return a + b;
                case Sub: return a - b;
                case Mul: return a * b;
                // A zero divisor raises here, so 5÷0 shows Error.
                case Div: if (b == 0) throw new DivideByZeroException(); return a / b;
                default: throw new System.FormatException($"Unknown operator '{op}'");
            }
        }
    }
}

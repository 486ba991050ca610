// Stand-in for the Input System package's UnityEngine.InputSystem namespace: the one keyboard the
// player types on, with every key the Calculator reads.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        readonly Dictionary<string, KeyControl> _keys = new Dictionary<string, KeyControl>();

        /// <summary>
        /// Never null here, unlike the Input System, where current is null when no keyboard is
        /// present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        KeyControl Key(string name)
        {
            if (!_keys.TryGetValue(name, out var key)) _keys[name] = key = new KeyControl();
            return key;
        }

        internal void ReleaseAll()
        {
            foreach (var key in _keys.Values) key.Release();
        }

        /// <summary>
        /// Only these keys exist; the Input System's Keyboard also has letter keys and many others,
        /// which KeysOf cannot find here.
        /// </summary>
        public KeyControl leftShiftKey => Key(nameof(leftShiftKey));
        public KeyControl rightShiftKey => Key(nameof(rightShiftKey));
        public KeyControl digit0Key => Key(nameof(digit0Key));
        public KeyControl digit1Key => Key(nameof(digit1Key));
        public KeyControl digit2Key => Key(nameof(digit2Key));
        public KeyControl digit3Key => Key(nameof(digit3Key));
        public KeyControl digit4Key => Key(nameof(digit4Key));
        public KeyControl digit5Key => Key(nameof(digit5Key));
        public KeyControl digit6Key => Key(nameof(digit6Key));
        public KeyControl digit7Key => Key(nameof(digit7Key));
        public KeyControl digit8Key => Key(nameof(digit8Key));
        public KeyControl digit9Key => Key(nameof(digit9Key));
        public KeyControl numpad0Key => Key(nameof(numpad0Key));
        public KeyControl numpad1Key => Key(nameof(numpad1Key));
        public KeyControl numpad2Key => Key(nameof(numpad2Key));
        public KeyControl numpad3Key => Key(nameof(numpad3Key));
        public KeyControl numpad4Key => Key(nameof(numpad4Key));
        public KeyControl numpad5Key => Key(nameof(numpad5Key));
        public KeyControl numpad6Key => Key(nameof(numpad6Key));
        public KeyControl numpad7Key => Key(nameof(numpad7Key));
        public KeyControl numpad8Key => Key(nameof(numpad8Key));
        public KeyControl numpad9Key => Key(nameof(numpad9Key));
        public KeyControl numpadPlusKey => Key(nameof(numpadPlusKey));
        public KeyControl numpadMinusKey => Key(nameof(numpadMinusKey));
        public KeyControl numpadMultiplyKey => Key(nameof(numpadMultiplyKey));
        public KeyControl numpadDivideKey => Key(nameof(numpadDivideKey));
        public KeyControl numpadEnterKey => Key(nameof(numpadEnterKey));
        public KeyControl numpadPeriodKey => Key(nameof(numpadPeriodKey));
        public KeyControl minusKey => Key(nameof(minusKey));
        public KeyControl slashKey => Key(nameof(slashKey));
        public KeyControl equalsKey => Key(nameof(equalsKey));
        public KeyControl enterKey => Key(nameof(enterKey));
        public KeyControl periodKey => Key(nameof(periodKey));
        public KeyControl commaKey => Key(nameof(commaKey));
        public KeyControl backspaceKey => Key(nameof(backspaceKey));
        public KeyControl deleteKey => Key(nameof(deleteKey));
        public KeyControl escapeKey => Key(nameof(escapeKey));
    }
}

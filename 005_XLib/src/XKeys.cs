using System;
using System.Text;

namespace XLib
{
    /// <summary>
    /// A structure containing key codes, that can be used in place of integer codes
    /// without having to cast them like: (int)XKeys.Backspace
    /// 
    /// These constants are equivalent in value to the wxWidgets key codes.
    /// </summary>
    public struct XKeys
    {
        /// <summary>
        /// The low 16 bits hold the key code and bits 16 to 18 hold the Shift, Ctrl and Alt flags.
        /// For example, Ctrl+A is 0x20041.
        /// </summary>
        private int _key;

        #region Constructors

        public XKeys(int keyData)
        {
            _key = keyData;
        }

        #endregion

        #region Explicit Members

        /// <summary>
        /// A boxed int is compared with the same letter-equality rule as an XKeys value. Any other
        /// type is never equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is int keyInt)
            {
                return Equals(new XKeys(keyInt), true);
            }
            else if (obj is XKeys keys)
            {
                return Equals(keys, true);
            }
            return false;
        }

        /// <summary>
        /// With letter checking on, a letter key matches regardless of case when the modifiers
        /// match. For example, Ctrl+'a' (0x20061) equals Ctrl+'A' (0x20041).
        /// </summary>
        private bool Equals(XKeys obj, bool checkLetterEquality)
        {
            // Always check full equalilty
            if (_key == obj._key)
            {
                return true;
            }

            // Optionally check for letter equality only (not key codes), which will occur when
            // letter key is combined with modifier key(s), which adjusts the key code to 128 or more.
            if (checkLetterEquality && Modifiers == obj.Modifiers && 
                HasLetter && LetterLower == obj.LetterLower)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return HasLetter ? (Modifiers | LetterLower) : _key;
        }

        public override string ToString()
        {
            return KeyText(_key);
        }

        /// <summary>
        /// Names always come out in the order Ctrl, Alt, Shift, then the key. For example, 0x30041
        /// gives "Ctrl+Shift+A".
        /// </summary>
        public static string KeyText(int key)
        {
            int k = key;
            StringBuilder keyName = new StringBuilder();

            // Write out control and shift modifiers if present
            if ((k & MOD_CMD) != 0)
            {
                if (keyName.Length > 0)
                    keyName.Append('+');
                keyName.Append("Ctrl");
                // Clearing each modifier bit after it is written leaves k holding only the key
                // code, plus any unnamed high bits.
                k -= MOD_CMD;
            }

            if ((k & MOD_ALT) != 0)
            {
                if (keyName.Length > 0)
                    keyName.Append('+');
                keyName.Append("Alt");
                k -= MOD_ALT;
            }

            if ((k & MOD_SHIFT) != 0)
            {
                if (keyName.Length > 0)
                    keyName.Append('+');
                keyName.Append("Shift");
                k -= MOD_SHIFT;
            }

            // Write out key itself if present
            if (k != 0)
            {
                if (keyName.Length > 0)
                    keyName.Append('+');

                // These case numbers are the literal values of the WXK constants below, for
                // example 8670 = 8600 + 70 for PageUp. They must be kept in step with those
                // constants.
                switch (k)
                {
                    case 8: keyName.Append("Backspace"); break;
                    case 9: keyName.Append("Tab"); break;
                    case 13: keyName.Append("Enter"); break;
                    case 27: keyName.Append("Escape"); break;
                    case 32: keyName.Append("Space"); break;
                    case 8670: keyName.Append("PageUp"); break;
                    case 8671: keyName.Append("PageDown"); break;
                    case 8690: keyName.Append("End"); break;
                    case 8689: keyName.Append("Home"); break;
                    case 8592: keyName.Append("Left"); break;
                    case 8593: keyName.Append("Up"); break;
                    case 8594: keyName.Append("Right"); break;
                    case 8595: keyName.Append("Down"); break;

                    // After a modifier, the character is upper-cased, so Ctrl+a shows as "Ctrl+A".
                    // A key on its own keeps its case. The (char) cast keeps only the low 16 bits.
                    default:
                        // It's not one of the standard keys, so just show its character value
                        if (keyName.Length > 0)
                            keyName.Append(char.ToUpper((char)k));
                        else
                            keyName.Append((char)k);
                        break;
                }

            }
            return keyName.ToString();
        }

        #endregion

        #region Key Code Checking

        /// <summary>
        /// Check whether the key includes a key code character, not just modifiers.
        /// 
        /// If this returns true, the `KeyChar` instance member can be used to retrieve the key character.
        /// </summary>
        public bool HasKeyCode
        {
            // This is true for any non-zero low 16 bits, arrow and paging codes included.
            get { return (_key & KeyFlags) != 0; }
        }

        /// <summary>
        /// Extract a letter from the key code (will mask out any modifier keys, e.g. Ctrl,Alt,Shift).
        /// 
        /// If no letter is in the key code (e.g. for arrow keys, etc.), returns the null character
        /// `XKeys.None`.
        /// </summary>
        public char Letter
        {
            get
            {
                try
                {
                    // The mask drops the modifier bits before the cast. Arrow codes such as 8592
                    // are not letters, so they give 0.
                    char keyChar = (char)(_key & KeyFlags);
                    if (char.IsLetter(keyChar))
                        return keyChar;
                    else
                        return (char)0;
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                    return (char)0;
                }
            }
        }

        /// <summary>
        /// True if the key contains a letter.
        /// </summary>
        public bool HasLetter { get { return Letter != (char)0; } }

        /// <summary>
        /// The lower-case letter of the key, or `XKeys.None` if the key isn't a letter.
        /// </summary>
        public char LetterLower { get { return (HasLetter ? char.ToLower(Letter) : (char)0); } }

        /// <summary>
        /// The upper-case letter of the key, or `XKeys.None` if the key isn't a letter.
        /// </summary>
        public char LetterUpper { get { return (HasLetter ? char.ToUpper(Letter) : (char)0); } }

        #endregion

        #region Modifier Checking

        /// <summary>
        /// Get the modifiers present for the key, i.e. any combination of `Shift`, `Ctrl` and `Alt`.
        /// </summary>
        public int Modifiers
        {
            // The mask 0xF0000 also keeps bit 0x80000, which has no named modifier.
            get { return _key & ModifierFlags; }
        }

        /// <summary>
        /// True if the Alt modifier is included.
        /// </summary>
        public bool HasAltModifier
        {
            get { return (_key & MOD_ALT) == MOD_ALT; }
        }

        /// <summary>
        /// True if the Control modifier is included.
        /// </summary>
        public bool HasControlModifier
        {
            get { return (_key & MOD_CMD) == MOD_CMD; }
        }

        /// <summary>
        /// True if the Shift modifier is included.
        /// </summary>
        public bool HasShiftModifier
        {
            get { return (_key & MOD_SHIFT) == MOD_SHIFT; }
        }

        /// <summary>
        /// True if any one or more of `Alt`, `Control` or `Shift` modifiers are combined with a key.
        /// </summary>
        public bool HasModifiers
        {
            get { return HasAltModifier || HasControlModifier || HasShiftModifier; }
        }

        #endregion

        #region Combining Modifiers/Keys

        public XKeys Combine(XKeys keys)
        {
            // Combine is a bitwise OR, so Combine(A, Control) gives 0x20041.
            return new XKeys(_key | keys._key);
        }

        public static XKeys Combine(XKeys key1, XKeys key2)
        {
            return new XKeys(key1._key | key2._key);
        }

        public static XKeys Combine(XKeys key, int modifier)
        {
            return new XKeys(key._key | modifier);
        }

        public static XKeys Combine(XKeys key, XKeys key2, XKeys key3)
        {
            return new XKeys(key._key | key2._key | key3._key);
        }

        public static XKeys Combine(XKeys key, XKeys key2, int modifier)
        {
            return new XKeys(key._key | key2._key | modifier);
        }

        #endregion

        #region ==/!= with int/XKeys types

        /// <summary>
        /// XKeys-to-XKeys equality uses the letter rule, but == against an int compares raw codes
        /// only. So Ctrl+a == (int) of Ctrl+A is false.
        /// </summary>
        public static bool operator ==(XKeys a, XKeys b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(XKeys a, XKeys b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// This is a raw code comparison, with no letter-case matching.
        /// </summary>
        public static bool operator ==(XKeys a, int b)
        {
            return a._key == b;
        }

        public static bool operator !=(XKeys a, int b)
        {
            return a._key != b;
        }

        #endregion

        #region Key Codes

        // Key codes
        public static readonly XKeys None = new XKeys(0);
        public static readonly XKeys Backspace = new XKeys(8);
        public static readonly XKeys Tab = new XKeys(9);
        public static readonly XKeys Return = new XKeys(13);
        /// <summary>
        /// Return and Enter share code 13, so they are always equal.
        /// </summary>
        public static readonly XKeys Enter = new XKeys(13);
        public static readonly XKeys Escape = new XKeys(27);
        public static readonly XKeys Space = new XKeys(32);
        public static readonly XKeys PageUp = new XKeys(WXK_PAGEUP);
        public static readonly XKeys PageDown = new XKeys(WXK_PAGEDOWN);
        public static readonly XKeys End = new XKeys(WXK_END);
        public static readonly XKeys Home = new XKeys(WXK_HOME);
        public static readonly XKeys Left = new XKeys(WXK_LEFT);
        public static readonly XKeys Up = new XKeys(WXK_UP);
        public static readonly XKeys Right = new XKeys(WXK_RIGHT);
        public static readonly XKeys Down = new XKeys(WXK_DOWN);

        // Key modifiers
        public static readonly XKeys Alt = new XKeys(MOD_ALT);
        public static readonly XKeys Control = new XKeys(MOD_CMD);
        public static readonly XKeys Shift = new XKeys(MOD_SHIFT);

        #endregion

        #region Private Members

        /// <summary>
        /// Home/End resolve to 8689/8690 and PageUp/PageDown to 8670/8671. KeyText matches on these
        /// numbers.
        /// </summary>
        private const int WXK_HOME = 8600 + 89;
        private const int WXK_END = 8600 + 90;
        private const int WXK_PAGEUP = 8600 + 70;
        private const int WXK_PAGEDOWN = 8600 + 71;
        private const int WXK_LEFT = 8592;
        private const int WXK_UP = 8593;
        private const int WXK_RIGHT = 8594;
        private const int WXK_DOWN = 8595;
        /// <summary>
        /// The modifier bits sit above KeyFlags, so they never collide with a 16-bit key code.
        /// </summary>
        private const int MOD_ALT = 0x40000;
        private const int MOD_CMD = 0x20000;
        private const int MOD_SHIFT = 0x10000;

        private const int ModifierFlags = 0xF0000;

        /// <summary>
        /// Flags for checking whether a key is present (masks out modifier key flags).
        /// </summary>
        const int KeyFlags = 0xFFFF;

        #endregion
    }
}

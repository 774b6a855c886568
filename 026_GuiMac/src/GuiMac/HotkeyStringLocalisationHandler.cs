/*
 * Turns a key code into display text for the current keyboard layout. LocaliseKeyCode picks a
 * per-layout switch for Danish, Dutch, Finnish, Norwegian or Swedish. A null layout or any other
 * value falls through to International, which returns the enum name. Each per-layout switch
 * returns fixed text for a handful of keys and the enum name for the rest, so an unlisted key
 * never fails.
 */
using Shared;
using Shared.Interfaces;

namespace GuiMac
{
    public class HotkeyStringLocalisationHandler : IHotkeyStringLocalisationHandler
    {
        /// <summary>
        /// Localises a given keycode to a specified keyboard
        /// </summary>
        /// <param name="keyboardLayout"></param>
        /// <param name="keyCode"></param>
        /// <returns>The corresponding character on the keyboard</returns>
        public string LocaliseKeyCode(KeyboardLayout? keyboardLayout, KeyCode keyCode)
        {
            // A null layout skips the switch and goes straight to the International fallback, as
            // does any layout value without a case below.
            if (keyboardLayout.HasValue)
            {
                // Example: Swedish with KeyCode.UmlautA returns "Å" from Swedish, while Swedish
                // with a key not listed there returns that key's enum name.
                switch (keyboardLayout.Value)
                {
                    case KeyboardLayout.Danish:
                        // Translate for danish    
                        return Danish(keyCode);

                    case KeyboardLayout.Dutch:
                        return Dutch(keyCode);

                    case KeyboardLayout.Finnish:
                        return Finnish(keyCode);

                    case KeyboardLayout.Norwegian:
                        return Norwegian(keyCode);

                    case KeyboardLayout.Swedish:
                        return Swedish(keyCode);
                }
            }

            // For international
            return International(keyCode);
        }

        private string International(KeyCode keyCode)
        {
            // Uses the enum member's name as text, e.g. KeyCode.Hyphen becomes "Hyphen"; no key is
            // special-cased.
            return keyCode.ToString();
        }

        private string Danish(KeyCode keyCode)
        {
            // Letter keys map to single letters, Å, Æ and Ø. Punctuation keys, including Dollar,
            // which only this layout lists, map to spelled-out names.
            switch (keyCode)
            {
                case KeyCode.Dollar:
                    return "Dollar";

                case KeyCode.Plus:
                    return "Plus";

                case KeyCode.AcuteAccent:
                    return "AcuteAccent";

                case KeyCode.UmlautA:
                    return "Å";

                case KeyCode.Diaeresis:
                    return "Diaeresis";

                case KeyCode.UmlautAE:
                    return "Æ";

                case KeyCode.UmlautOE:
                    return "Ø";

                case KeyCode.Apostrophe:
                    return "Apostrophe";

                case KeyCode.Chevron:
                    return "Chevron";

                case KeyCode.Hyphen:
                    return "Hyphen";

                default:
                    return keyCode.ToString();
            }
        }

        private string Dutch(KeyCode keyCode)
        {
            // Only the default branch exists, so Dutch output is identical to International.
            switch (keyCode)
            {
                default:
                    return keyCode.ToString();
            }
        }

        private string Finnish(KeyCode keyCode)
        {
            // Lists the same keys as Danish except Dollar; the letter keys return Å, Ä and Ö.
            switch (keyCode)
            {
                case KeyCode.Plus:
                    return "Plus";

                case KeyCode.AcuteAccent:
                    return "AcuteAccent";

                case KeyCode.UmlautA:
                    return "Å";

                case KeyCode.Diaeresis:
                    return "Diaeresis";

                case KeyCode.UmlautOE:
                    return "Ä";

                case KeyCode.UmlautAE:
                    return "Ö";

                case KeyCode.Apostrophe:
                    return "Apostrophe";

                case KeyCode.Chevron:
                    return "Chevron";

                case KeyCode.Hyphen:
                    return "Hyphen";

                default:
                    return keyCode.ToString();
            }
        }

        private string Norwegian(KeyCode keyCode)
        {
            // Lists the same keys as Finnish. The letter keys give Å, Æ and Ø, and Apostrophe is
            // the one punctuation key shown as a symbol, "@", rather than a name.
            switch (keyCode)
            {
                case KeyCode.Plus:
                    return "Plus";

                case KeyCode.AcuteAccent:
                    return "AcuteAccent";

                case KeyCode.UmlautA:
                    return "Å";

                case KeyCode.Diaeresis:
                    return "Diaeresis";

                case KeyCode.Apostrophe:
                    return "@";

                case KeyCode.UmlautOE:
                    return "Æ";

                case KeyCode.UmlautAE:
                    return "Ø";

                case KeyCode.Chevron:
                    return "Chevron";

                case KeyCode.Hyphen:
                    return "Hyphen";

                default:
                    return keyCode.ToString();
            }
        }

        private string Swedish(KeyCode keyCode)
        {
            // Returns exactly the same text as Finnish for every key.
            switch (keyCode)
            {
                case KeyCode.Plus:
                    return "Plus";

                case KeyCode.AcuteAccent:
                    return "AcuteAccent";

                case KeyCode.UmlautA:
                    return "Å";

                case KeyCode.Diaeresis:
                    return "Diaeresis";

                case KeyCode.UmlautOE:
                    return "Ä";

                case KeyCode.UmlautAE:
                    return "Ö";

                case KeyCode.Apostrophe:
                    return "Apostrophe";

                case KeyCode.Chevron:
                    return "Chevron";

                case KeyCode.Hyphen:
                    return "Hyphen";

                default:
                    return keyCode.ToString();
            }
        }
    }
}

/*
 * Fills a voice list and picks a default voice for a locale. PopulateVoiceList sorts the
 * provider's voices for the profile locale with VoiceComparer and then passes each one to the
 * addVoice callback. It drops any Eloquence voice that matches an AutomaticHq voice in locale and
 * in name once parenthesised text is removed. SetDefaultVoice selects a fixed voice title in the
 * popup, but only for the Danish and Norwegian Bokmål locales.
 */
using System.Collections.Generic;
using AppKit;
using DesktopIntegrationMac;
using Shared;
using Shared.Interfaces;
using Util;

namespace GuiMac.SettingsDialog
{
    public static class VoiceListUtils
    {
        /// <summary>
        /// These codes are compared by exact ordinal equality, so a different casing such as da-dk
        /// gets no default.
        /// </summary>
        private static string _danish = "da-DK";
        private static string _norwegian = "nb-NO";
        private static string _defaultDanishVoice = "Christel";
        private static string _defaultNorwegianVoice = "Finn";

        public static void PopulateVoiceList(IVoiceProvider voiceProvider, string profileLocale, System.Action<IVoice> addVoice)
        {
            List<IVoice> voices = voiceProvider.AvailableVoices(profileLocale);
            // Because sorting happens first, addVoice receives the kept voices in comparer order.
            voices.Sort(new VoiceComparer(profileLocale));

            // Build a list of all AutomaticHq voices
            var automaticHqVoices = new List<IVoice>();
            foreach (var voice in voices)
            {
                if (voice.VoiceType == VoiceType.AutomaticHq)
                {
                    automaticHqVoices.Add(voice);
                }
            }

            // Check the list of all voices and make sure that we are not adding duplicate Eloquence voices
            foreach (var voice in voices)
            {
                // An Eloquence voice is skipped when any AutomaticHq voice shares its locale and
                // its name with the bracketed part removed. Voices of every other type are always
                // added.
                if (voice.VoiceType == VoiceType.Eloquence)
                {
                    var duplicateFound = false;
                    foreach (var automaticHqVoice in automaticHqVoices)
                    {
                        if(voice.Locale.Equals(automaticHqVoice.Locale) &&
                            voice.Name.RemoveParenthesesContent().Equals(automaticHqVoice.Name.RemoveParenthesesContent()))
                        {
                            duplicateFound = true;
                            break;
                        }
                    }
                    if (!duplicateFound)
                    {
                        addVoice(voice);
                    }
                }
                else
                {
                    addVoice(voice);
                }
            }
        }

        public static void SetDefaultVoice(NSPopUpButton button, string profileLocale)
        {
            string defaultVoice;

            // Any locale other than the two below returns without touching the popup's selection.
            if (profileLocale == _danish)
            {
                defaultVoice = _defaultDanishVoice;
            }
            else if (profileLocale == _norwegian)
            {
                defaultVoice = _defaultNorwegianVoice;
            }
            else
            {
                return;
            }

            // Selects the first item whose title equals the default name exactly. If no item
            // matches, the current selection stays.
            foreach (var item in button.Items())
            {
                if(item.Title == defaultVoice)
                {
                    button.SelectItem(item);
                    break;
                }
            }
        }
    }
}

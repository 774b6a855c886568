/*
 * Detects the active macOS keyboard layout once, at construction, through the Carbon Text Input
 * Sources API, and maps its input source ID to a KeyboardLayout value. It then delegates key-code
 * text to HotkeyStringLocalisationHandler using that fixed layout. Any failure or unknown ID
 * yields International, and a layout change after construction is not seen.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
using Shared;
using Shared.Interfaces;

namespace GuiMac
{
    public class KeyboardLayoutManager : IKeyboardLayoutManager
    {
        /// <summary>
        /// Key passed to TISGetInputSourceProperty to ask for the input source's identifier string.
        /// </summary>
        static readonly NSString TISPropertyInputSourceID = "TISPropertyInputSourceID";
        readonly ILog _log;
        readonly IHotkeyStringLocalisationHandler _localisationHandler;
        readonly KeyboardLayout _keyboardLayout;

        [DllImport("/System/Library/Frameworks/Carbon.framework/Carbon", EntryPoint = "TISCopyCurrentKeyboardLayoutInputSource")]
        static extern NativeHandle TISCopyCurrentKeyboardLayoutInputSource();

        [DllImport("/System/Library/Frameworks/Carbon.framework/Carbon", EntryPoint = "TISGetInputSourceProperty")]
        static extern NativeHandle TISGetInputSourceProperty(NativeHandle inputSource, IntPtr propertyKey);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        static extern void CFRelease(NativeHandle cf);

        public KeyboardLayoutManager()
        {
            _log = AppDelegate.Log;
            _localisationHandler = new HotkeyStringLocalisationHandler();

            // A null result falls to the default case, since no case label matches null.
            var currentKeyboardLayout = GetCurrentKeyboardLayout();

            switch (currentKeyboardLayout)
            {
                case "com.apple.keylayout.Danish":
                    _keyboardLayout = KeyboardLayout.Danish;
                    break;

                case "com.apple.keylayout.Dutch":
                    _keyboardLayout = KeyboardLayout.Dutch;
                    break;

                case "com.apple.keylayout.Finnish":
                    _keyboardLayout = KeyboardLayout.Finnish;
                    break;

                case "com.apple.keylayout.Norwegian":
                    _keyboardLayout = KeyboardLayout.Norwegian;
                    break;

                case "com.apple.keylayout.Swedish":
                    _keyboardLayout = KeyboardLayout.Swedish;
                    break;

                default:
                    _keyboardLayout = KeyboardLayout.International;
                    break;
            }
        }

        private string GetCurrentKeyboardLayout()
        {
            try
            {
                // Copy-rule call: the caller owns the returned reference, which the finally block
                // releases.
                var sourceRef = TISCopyCurrentKeyboardLayoutInputSource();

                if (sourceRef == NativeHandle.Zero)
                {
                    _log.LogDebug(GetType(), "No current keyboard layout.");
                    return null;
                }

                try
                {
                    // Get-rule call: the returned string belongs to the input source and is not
                    // released here. It is read before sourceRef is released in finally.
                    var inputSourceIdPtr = TISGetInputSourceProperty(sourceRef, TISPropertyInputSourceID.Handle);

                    if (inputSourceIdPtr == IntPtr.Zero)
                    {
                        _log.LogDebug(GetType(), "Failed to retrieve the input source ID.");
                        return null;
                    }

                    // Wraps the native CFString as an NSString, relying on toll-free bridging.
                    var inputSourceId = Runtime.GetNSObject<NSString>(inputSourceIdPtr);

                    return inputSourceId?.ToString();
                }
                finally
                {
                    CFRelease(sourceRef);
                }
            }
            catch (Exception)
            {
                // Any exception from the native calls is swallowed and reported as null, so
                // construction falls back to International.
                return null;
            }
        }

        public KeyboardLayout GetKeyboardLayout()
        {
            return _keyboardLayout;
        }

        /// <summary>
        /// Example: with a Swedish layout detected, KeyCode.UmlautA gives "Å".
        /// </summary>
        public string LocaliseKeyCode(KeyCode keyCode)
        {
            return _localisationHandler.LocaliseKeyCode(_keyboardLayout, keyCode);
        }
    }
}

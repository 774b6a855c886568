/*
 * Stand-in for the macOS system libraries that the project's code calls by P/Invoke (IOKit, the Objective-C
 * runtime, Carbon's text input sources, CoreGraphics' window capture and keyboard events, the accessibility check).
 * Built into libmacos.so by macOS.csproj; ObjCRuntime/NativeStandIn.cs maps the Apple library names to it. Every function answers "nothing":
 * no service, no object, a null reference, 0 or false; only "init" gives back the object it was sent to, so that
 * a binding's object can be made (as in Apple's runtime, a selector points at its name, see ObjCRuntime/Selector.cs).
 */
#include <stdint.h>
#include <stddef.h>
#include <string.h>

/* IOKit */
uint32_t IOServiceGetMatchingService(uint32_t mainPort, void *matching) { return 0; }
void *IOServiceMatching(const char *name) { return NULL; }
void *IORegistryEntryCreateCFProperty(uint32_t entry, void *key, void *allocator, uint32_t options) { return NULL; }
int32_t IOObjectRelease(uint32_t object) { return 0; }

/* Objective-C runtime. The answer fills both return registers, so that a two-word struct (NSRange) comes back zero. */
typedef struct { void *first; intptr_t second; } answer;
static answer reply(void *receiver, const char *selector)
{
    answer a = { selector != NULL && strcmp(selector, "init") == 0 ? receiver : NULL, 0 };
    return a;
}
answer objc_msgSend(void *receiver, const char *selector) { return reply(receiver, selector); }
answer objc_msgSendSuper(void *super, const char *selector) { return reply(super, selector); }
void objc_msgSend_stret(void *result, void *receiver, void *selector) { }
void objc_msgSendSuper_stret(void *result, void *super, void *selector) { }

/* Carbon (text input sources) */
void *TISCopyCurrentKeyboardLayoutInputSource(void) { return NULL; }
void *TISGetInputSourceProperty(void *source, void *key) { return NULL; }

/* CoreGraphics (window capture, keyboard events), CoreFoundation, ApplicationServices (accessibility) */
typedef struct { double x, y, width, height; } CGRect;
void *CGWindowListCreateImage(CGRect bounds, uint32_t option, uint32_t window, uint32_t image) { return NULL; }
void *CGEventCreateKeyboardEvent(void *source, uint16_t virtualKey, _Bool keyDown) { return NULL; }
void CGEventKeyboardSetUnicodeString(void *event, size_t length, const uint16_t *string) { }
void CGEventSetFlags(void *event, uint64_t flags) { }
void CGEventPost(uint32_t tap, void *event) { }
void CFRelease(const void *cf) { }
_Bool AXIsProcessTrusted(void) { return 0; }

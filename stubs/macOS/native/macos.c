/*
 * Stand-in for the macOS system libraries that the project's code calls by P/Invoke (IOKit, the Objective-C
 * runtime, Carbon's text input sources, CoreGraphics' window capture). Built into libmacos.so by macOS.csproj;
 * ObjCRuntime/NativeStandIn.cs maps the Apple library names to it. Every function answers "nothing":
 * no service, no object, a null reference.
 */
#include <stdint.h>
#include <stddef.h>

/* IOKit */
uint32_t IOServiceGetMatchingService(uint32_t mainPort, void *matching) { return 0; }
void *IOServiceMatching(const char *name) { return NULL; }
void *IORegistryEntryCreateCFProperty(uint32_t entry, void *key, void *allocator, uint32_t options) { return NULL; }
int32_t IOObjectRelease(uint32_t object) { return 0; }

/* Objective-C runtime */
void *objc_msgSend(void *receiver, void *selector) { return NULL; }
void *objc_msgSendSuper(void *super, void *selector) { return NULL; }
void objc_msgSend_stret(void *result, void *receiver, void *selector) { }
void objc_msgSendSuper_stret(void *result, void *super, void *selector) { }

/* Carbon (text input sources) */
void *TISCopyCurrentKeyboardLayoutInputSource(void) { return NULL; }
void *TISGetInputSourceProperty(void *source, void *key) { return NULL; }

/* CoreGraphics */
typedef struct { double x, y, width, height; } CGRect;
void *CGWindowListCreateImage(CGRect bounds, uint32_t option, uint32_t window, uint32_t image) { return NULL; }

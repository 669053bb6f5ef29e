/*
 * Windows API stand-in for running sTorrent under Mono on Linux.
 *
 * Not Windows code: a tiny shared library (libstwin32.so) exporting only the
 * kernel32, shell32, user32 and uxtheme entry points the program P/Invokes
 * (WindowsIntegration.cs, Ui/NativeMethods.cs). Each one does the harmless
 * Linux equivalent: nothing, and reports success. The app's App.config maps
 * the DLL names here with <dllmap os="!windows">; Windows ignores the map.
 * Built by sTorrent/sTorrent.csproj on non-Windows hosts (gcc).
 */
#include <stdint.h>

/* kernel32: there is no sleep blocking here; returns a previous state (ES_CONTINUOUS), i.e. success. */
uint32_t SetThreadExecutionState(uint32_t flags) { (void)flags; return 0x80000000u; }

/* shell32: no shell to tell about changed file associations. */
void SHChangeNotify(int32_t eventId, uint32_t flags, void *item1, void *item2)
{ (void)eventId; (void)flags; (void)item1; (void)item2; }

/* user32: Mono's controls have no native window messages to answer; every message returns 0. */
intptr_t SendMessageW(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{ (void)hwnd; (void)msg; (void)wParam; (void)lParam; return 0; }

/* uxtheme: no visual themes; S_OK. */
int32_t SetWindowTheme(void *hwnd, const uint16_t *subAppName, const uint16_t *subIdList)
{ (void)hwnd; (void)subAppName; (void)subIdList; return 0; }

/*
 * Stand-in for the Windows DLLs the program imports (user32, gdi32, uxtheme, dwmapi, comctl32,
 * ntdll and the kernel32 functions Mono lacks). This is not Windows: every function the code
 * declares through [DllImport] is exported here with a neutral result (0, FALSE, NULL), draws
 * nothing, hooks nothing and writes nothing into its out-parameters. App.config maps each DLL
 * name to this library with Mono's <dllmap>; App.csproj compiles it with gcc into the output
 * folder. Signatures follow the C# declarations (int/BOOL = 32 bits, handles = pointers).
 */
#include <stdint.h>

typedef void *HANDLE;
typedef int32_t BOOL;
typedef struct { int32_t x, y; } POINT; /* System.Drawing.Point passed by value */
typedef const uint16_t *LPCWSTR;

/* user32 */
HANDLE WindowFromPoint(POINT point) { return 0; }
int32_t GetClassName(HANDLE hwnd, uint16_t *buffer, int32_t max) { return 0; }
BOOL EnumWindows(void *callback, HANDLE lparam) { return 0; }
int32_t GetWindowThreadProcessId(HANDLE hwnd, int32_t *processId) { return 0; }
BOOL IsWindowVisible(HANDLE hwnd) { return 0; }
int32_t GetWindowText(HANDLE hwnd, uint16_t *buffer, int32_t max) { return 0; }
BOOL GetWindowRect(HANDLE hwnd, void *rect) { return 0; }
HANDLE SendMessage(HANDLE hwnd, int32_t msg, HANDLE wparam, HANDLE lparam) { return 0; }
HANDLE SendMessageW(HANDLE hwnd, int32_t msg, HANDLE wparam, HANDLE lparam) { return 0; }
BOOL GetUpdateRect(HANDLE hwnd, void *rect, BOOL erase) { return 0; }
BOOL PrintWindow(HANDLE hwnd, HANDLE hdc, uint32_t flags) { return 0; }
HANDLE GetAncestor(HANDLE hwnd, uint32_t flags) { return 0; }
HANDLE SetWindowsHookEx(int32_t id, void *proc, HANDLE module, uint32_t threadId) { return 0; }
HANDLE CallNextHookEx(HANDLE hook, int32_t code, HANDLE wparam, HANDLE lparam) { return 0; }
BOOL UnhookWindowsHookEx(HANDLE hook) { return 0; }
BOOL InvalidateRect(HANDLE hwnd, HANDLE rect, BOOL erase) { return 0; }
BOOL SetWindowPos(HANDLE hwnd, HANDLE after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags) { return 0; }
HANDLE BeginPaint(HANDLE hwnd, void *paint) { return 0; }
BOOL EndPaint(HANDLE hwnd, void *paint) { return 0; }
BOOL ScreenToClient(HANDLE hwnd, void *point) { return 0; }
int32_t FillRect(HANDLE hdc, void *rect, HANDLE brush) { return 0; }
int32_t DrawTextW(HANDLE hdc, LPCWSTR text, int32_t count, void *rect, uint32_t format) { return 0; }

/* gdi32 */
HANDLE CreateCompatibleDC(HANDLE hdc) { return 0; }
HANDLE CreateCompatibleBitmap(HANDLE hdc, int32_t width, int32_t height) { return 0; }
HANDLE SelectObject(HANDLE hdc, HANDLE object) { return 0; }
BOOL DeleteDC(HANDLE hdc) { return 0; }
BOOL DeleteObject(HANDLE object) { return 0; }
BOOL SetViewportOrgEx(HANDLE hdc, int32_t x, int32_t y, HANDLE previous) { return 0; }
BOOL BitBlt(HANDLE hdc, int32_t x, int32_t y, int32_t w, int32_t h, HANDLE src, int32_t sx, int32_t sy, int32_t rop) { return 0; }
BOOL RectVisible(HANDLE hdc, void *rect) { return 0; }
HANDLE CreateSolidBrush(int32_t color) { return 0; }
HANDLE CreatePen(int32_t style, int32_t width, int32_t color) { return 0; }
BOOL MoveToEx(HANDLE hdc, int32_t x, int32_t y, HANDLE previous) { return 0; }
BOOL LineTo(HANDLE hdc, int32_t x, int32_t y) { return 0; }
int32_t SetTextColor(HANDLE hdc, int32_t color) { return 0; }
int32_t SetBkMode(HANDLE hdc, int32_t mode) { return 0; }
uint32_t SetTextAlign(HANDLE hdc, uint32_t align) { return 0; }
BOOL ExtTextOutW(HANDLE hdc, int32_t x, int32_t y, uint32_t options, void *rect, LPCWSTR text, int32_t count, HANDLE dx) { return 0; }
BOOL GetTextExtentPoint32W(HANDLE hdc, LPCWSTR text, int32_t count, void *size) { return 0; }
BOOL GetTextMetricsW(HANDLE hdc, void *metrics) { return 0; }

/* uxtheme, dwmapi, comctl32 */
int32_t SetWindowTheme(HANDLE hwnd, LPCWSTR subAppName, LPCWSTR subIdList) { return 0; }
int32_t DwmSetWindowAttribute(HANDLE hwnd, int32_t attr, int32_t *value, int32_t size) { return 0; }
int32_t DwmGetWindowAttribute(HANDLE hwnd, int32_t attr, int32_t *value, int32_t size) { return 0; }
BOOL ImageList_Draw(HANDLE list, int32_t index, HANDLE hdc, int32_t x, int32_t y, int32_t style) { return 0; }

/* ntdll, kernel32 */
int32_t RtlGetVersion(void *info) { return 0; }
uint32_t GetCurrentThreadId(void) { return 0; }
HANDLE LoadLibrary(LPCWSTR name) { return 0; }
HANDLE GetProcAddress(HANDLE module, HANDLE ordinal) { return 0; }

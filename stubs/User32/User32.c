/*
 * Stand-in for Windows' User32.dll, which Linux does not have: a virtual keyboard and pointer.
 * Built by User32.targets into libUser32.dll.so, the name .NET on Linux loads for DllImport("User32.dll").
 * It exports only the functions the script operations import, with Windows' signatures; nothing reaches
 * a real device. Key and mouse-button states use the bits of the engine's emulation (SuppressedIOData):
 * 0x80 while down, 1 toggled on each press.
 */
#include <stdint.h>

typedef struct { int32_t x, y; } POINT;

static unsigned char keys[256];
static POINT cursor;

static void key(unsigned vk, int up)
{
	vk &= 0xFF;
	if (up) keys[vk] &= (unsigned char)~0x80;
	else keys[vk] = (unsigned char)(0x80 | (~keys[vk] & 1));
}

void keybd_event(uint8_t bVk, uint8_t bScan, uint32_t dwFlags, uintptr_t dwExtraInfo)
{
	key(bVk, dwFlags & 2); /* KEYEVENTF_KEYUP */
}

/* The virtual-key codes of the buttons: left 1, right 2, middle 4, X buttons 5 and 6 (dwData 1 or 2). */
void mouse_event(uint32_t dwFlags, uint32_t dx, uint32_t dy, uint32_t dwData, uintptr_t dwExtraInfo)
{
	if (dwFlags & 0x02) key(1, 0);
	if (dwFlags & 0x04) key(1, 1);
	if (dwFlags & 0x08) key(2, 0);
	if (dwFlags & 0x10) key(2, 1);
	if (dwFlags & 0x20) key(4, 0);
	if (dwFlags & 0x40) key(4, 1);
	if (dwFlags & 0x80) key(4 + dwData, 0);
	if (dwFlags & 0x100) key(4 + dwData, 1);
}

int16_t GetKeyState(int nVirtKey)
{
	unsigned char s = keys[nVirtKey & 0xFF];
	return (int16_t)((s & 0x80 ? 0xFF80 : 0) | (s & 1));
}

int GetCursorPos(POINT *p)
{
	*p = cursor;
	return 1;
}

int SetCursorPos(int X, int Y)
{
	cursor.x = X;
	cursor.y = Y;
	return 1;
}

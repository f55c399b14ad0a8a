/* Stand-in for user32.dll, with the three functions that the Collector's MainForm imports. Keys go to the X display
 * through XTest, into the window that has the focus, as SendInput types them on Windows: a letter key without Shift
 * types the small letter, the number and numeric pad keys type digits. */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>

typedef struct {
	int16_t virtual_key;
	int16_t scan_code;
	int32_t flags;
	int32_t time;
	void *extra_info;
} keyboard_input;

typedef struct {
	int32_t type;
	union {
		keyboard_input keyboard;
		unsigned char mouse[32];
	} u;
} input;

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x2

static Display *display(void)
{
	static Display *d;
	if (d == NULL)
		d = XOpenDisplay(NULL);
	return d;
}

static KeySym keysym_of(int vk)
{
	if (vk >= 'A' && vk <= 'Z')
		return XK_a + (vk - 'A');
	if (vk >= '0' && vk <= '9')
		return XK_0 + (vk - '0');
	if (vk >= 0x60 && vk <= 0x69) /* VK_NUMPAD0..9 */
		return XK_0 + (vk - 0x60);
	if (vk >= 0x70 && vk <= 0x7B) /* VK_F1..F12 */
		return XK_F1 + (vk - 0x70);
	switch (vk) {
	case 0x08: return XK_BackSpace;
	case 0x09: return XK_Tab;
	case 0x0D: return XK_Return;
	case 0x20: return XK_space;
	case 0x25: return XK_Left;
	case 0x26: return XK_Up;
	case 0x27: return XK_Right;
	case 0x28: return XK_Down;
	case 0xBC: return XK_comma;
	case 0xBD: return XK_minus;
	case 0xBE: return XK_period;
	}
	return NoSymbol;
}

void *GetForegroundWindow(void)
{
	Window focus = 0;
	int revert;
	if (display() != NULL)
		XGetInputFocus(display(), &focus, &revert);
	return (void *)(uintptr_t)focus;
}

int32_t MapVirtualKey(int32_t code, int32_t map_type)
{
	KeySym sym = keysym_of(code);
	return sym == NoSymbol || display() == NULL ? 0 : XKeysymToKeycode(display(), sym);
}

uint32_t SendInput(int32_t count, input *inputs, int32_t size)
{
	uint32_t sent = 0;
	if (display() == NULL)
		return 0;
	for (int i = 0; i < count; i++) {
		input *in = (input *)((char *)inputs + (size_t)i * size);
		KeySym sym = keysym_of(in->u.keyboard.virtual_key);
		KeyCode code = sym == NoSymbol ? 0 : XKeysymToKeycode(display(), sym);
		if (in->type != INPUT_KEYBOARD || code == 0)
			continue;
		XTestFakeKeyEvent(display(), code, (in->u.keyboard.flags & KEYEVENTF_KEYUP) ? False : True, CurrentTime);
		sent++;
	}
	XFlush(display());
	return sent;
}

// Stand-in for a sound device: the winmm.dll functions the C# code imports. It plays nothing; it writes
// each call as one line "<seconds since first call> <function> <content>" to the file named by
// OTK3_WINMM_LOG (appended), or to stderr when that is unset, and reports success.
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

static double t0 = -1;

static void logline(const char *fmt, ...)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	double t = ts.tv_sec + ts.tv_nsec * 1e-9;
	if (t0 < 0) t0 = t;
	// Opened per line, so a run (or a test) may point the variable elsewhere at any time.
	const char *path = getenv("OTK3_WINMM_LOG");
	FILE *f = path && *path ? fopen(path, "a") : 0, *out = f ? f : stderr;
	fprintf(out, "%.3f ", t - t0);
	va_list ap;
	va_start(ap, fmt);
	vfprintf(out, fmt, ap);
	va_end(ap);
	fputc('\n', out);
	if (f) fclose(f);
}

// The handle is a 32-bit int on the C# side (ref int), so only 4 bytes are written.
int32_t midiOutOpen(int32_t *handle, int32_t deviceID, void *proc, int32_t instance, int32_t flags)
{
	*handle = 1;
	logline("midiOutOpen device=%d handle=1", deviceID);
	return 0;
}

// message: status byte (kind in the high nibble, channel in the low one), then data 1, then data 2.
int32_t midiOutShortMsg(int32_t handle, int32_t message)
{
	static const char *kind[] = { "note-off", "note-on", "aftertouch", "control", "program", "pressure", "pitch-bend" };
	static const char *a[] = { "note", "note", "note", "ctrl", "program", "pressure", "lsb" };
	static const char *b[] = { "vel", "vel", "pressure", "value", 0, 0, "msb" };
	int s = message & 0xFF, d1 = (message >> 8) & 0xFF, d2 = (message >> 16) & 0xFF, k = (s >> 4) - 8;
	if (k < 0 || k > 6) logline("midiOutShortMsg status=0x%02X d1=%d d2=%d", s, d1, d2);
	else if (b[k]) logline("midiOutShortMsg %s ch=%d %s=%d %s=%d", kind[k], s & 15, a[k], d1, b[k], d2);
	else logline("midiOutShortMsg %s ch=%d %s=%d", kind[k], s & 15, a[k], d1);
	return 0;
}

// Strings come as UTF-8 (default CharSet). Queries answer an empty string.
int32_t mciSendString(const char *command, char *ret, int32_t retLength, void *hwndCallback)
{
	logline("mciSendString %s", command ? command : "");
	if (ret && retLength > 0) ret[0] = 0;
	return 0;
}

int32_t mciGetErrorString(int32_t errCode, char *errMsg, int32_t buflen)
{
	logline("mciGetErrorString %d", errCode);
	if (errMsg && buflen > 0) snprintf(errMsg, buflen, "MCI error %d", errCode);
	return 1;
}

int32_t mciGetDeviceID(const char *device)
{
	logline("mciGetDeviceID %s", device ? device : "");
	return 1;
}

// CharSet.Unicode: the name comes as UTF-16 and is logged as UTF-8.
int32_t PlaySound(const uint16_t *sound, void *hmod, int32_t flags)
{
	char s[1024];
	int n = 0;
	for (; sound && *sound && n < 1020; sound++) {
		unsigned c = *sound;
		if (c < 0x80) s[n++] = c;
		else if (c < 0x800) { s[n++] = 0xC0 | c >> 6; s[n++] = 0x80 | (c & 63); }
		else { s[n++] = 0xE0 | c >> 12; s[n++] = 0x80 | (c >> 6 & 63); s[n++] = 0x80 | (c & 63); }
	}
	s[n] = 0;
	logline("PlaySound %s flags=0x%X", s, flags);
	return 1;
}

// Low word: left volume, high word: right volume (0..0xFFFF).
uint32_t waveOutSetVolume(intptr_t device, uint32_t volume)
{
	logline("waveOutSetVolume device=%d left=%u right=%u", (int)device, volume & 0xFFFF, volume >> 16);
	return 0;
}

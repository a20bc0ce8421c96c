/*
 * Stand-in for the Windows Mobile device's coredll.dll: the few calls that
 * CoreDLL.cs imports, answered as the device would. Built into libcoredll.so,
 * which Mono finds through LD_LIBRARY_PATH for [DllImport("coredll.dll")].
 * Settings: DEVICE_OEMINFO (the OEM string), DEVICE_PRESET_ID and
 * DEVICE_PLATFORM_ID (the bytes of the device id).
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPI_GETOEMINFO 0x102
#define IOCTL_HAL_GET_DEVICEID ((0x101 << 16) | (21 << 2))
#define IOCTL_HAL_REBOOT ((0x101 << 16) | (15 << 2))
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122

static const char *setting(const char *name, const char *fallback)
{
	const char *value = getenv(name);
	return value ? value : fallback;
}

int SystemIdleTimerReset(void)
{
	return 1;
}

int SystemParametersInfo(unsigned int action, unsigned int size, char *buffer, unsigned int winIni)
{
	const char *oem = setting("DEVICE_OEMINFO", "WM6 Emulator");
	if (action != SPI_GETOEMINFO || buffer == NULL || size <= strlen(oem)) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	strcpy(buffer, oem);
	return 1;
}

int KernelIoControl(int code, void *in, int inSize, unsigned char *out, int outSize, int *returned)
{
	if (code == IOCTL_HAL_REBOOT) {
		printf("coredll: the device resets now\n");
		fflush(stdout);
		return 1;
	}
	if (code != IOCTL_HAL_GET_DEVICEID) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	const char *preset = setting("DEVICE_PRESET_ID", "PRESET-0001");
	const char *platform = setting("DEVICE_PLATFORM_ID", "PLATFORM-42");
	int presetBytes = strlen(preset), platformBytes = strlen(platform);
	int header[5] = { 20 + presetBytes + platformBytes, 20, presetBytes, 20 + presetBytes, platformBytes };
	if (out == NULL || outSize < header[0]) {
		if (out != NULL && outSize >= 4)
			memcpy(out, header, 4);
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memcpy(out, header, sizeof header);
	memcpy(out + 20, preset, presetBytes);
	memcpy(out + 20 + presetBytes, platform, platformBytes);
	if (returned)
		*returned = header[0];
	return 1;
}

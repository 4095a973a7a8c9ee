/*
 * STAND-IN for the display driver's DispApi.dll, for a Windows machine without the real driver.
 * It is not the driver: it talks to no display. It exports only the functions that the programs'
 * NativeMethods import, with the struct layouts of ../shared/GAPS.md, and keeps the state of
 * DISPAPI_DEVICES displays (1 to 8, default 1) in DispApi.dat beside itself, so that what one
 * program writes the next one reads: for each display a 64 KiB ConfigInfo EEPROM (dataNo 52), its
 * link-table entry, the live backlight, the LED state, and what the touch filter assigned.
 * A touch panel reads as touched while the left mouse button is down. The version is plain and a
 * CPU reset changes nothing.
 *
 * Build: x86_64-w64-mingw32-gcc -shared -O2 -static-libgcc -o bin/DispApi.dll stubs/DispApi/DispApi.c
 */
#include <windows.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DLLEXPORT __declspec(dllexport)

#define DEVICE_MAX 8
#define EEPROM_SIZE 0x10000
#define CONFIG_INFO 52
#define OFFSET_EXTEND_ID 342     /* 1 = an iDisplay */
#define OFFSET_DISP_TYPE 352     /* 0x10 = matrix dimming, so BLBrightSet offers auto mode */
#define OFFSET_BOOT_BRIGHT 1756  /* DispSaveBLBrightnessEx stores the live value here */
#define PATH_SIZE 260

typedef struct {
	unsigned char ucEnumID;
	unsigned char ucScreenNo;
	char cTouchInstance[PATH_SIZE];
} DISP_DEV_TABLE;

typedef struct {
	int iColor;
	int iState;
	int iPatternState;
} DISP_LED_STATE;

typedef struct {
	BOOL bStatus;
} ST_TOUCH_DATA_;

typedef struct {
	int lx;
	int ly;
} TPFILTER_POINT;

typedef struct {
	TPFILTER_POINT stOffset;
	TPFILTER_POINT stScale;
} TPFILTER_CALIBRATE;

typedef void (WINAPI *FindedTouchPanel)(BOOL successFlag);

typedef struct {
	unsigned char eeprom[EEPROM_SIZE];
	DISP_DEV_TABLE link;
	int blId;
	int blValue;
	DISP_LED_STATE led;
	char filterPath[PATH_SIZE];
} DEVICE;

typedef struct {
	unsigned char index;
	int timeoutMs;
	FindedTouchPanel callback;
} FILTER_WAIT;

static DEVICE devices[DEVICE_MAX];
static char statePath[MAX_PATH];
static volatile LONG filterCancel;

/* The number of displays, from DISPAPI_DEVICES. */
static int DeviceNum(void)
{
	char buf[16];
	int num = 1;
	if (GetEnvironmentVariableA("DISPAPI_DEVICES", buf, sizeof(buf)) > 0) {
		num = atoi(buf);
	}
	return (num < 1 || num > DEVICE_MAX) ? 1 : num;
}

/* Reads the state file; a missing or short file gives new displays. */
static void LoadState(void)
{
	int i;
	FILE *fp = fopen(statePath, "rb");
	if (fp != NULL) {
		size_t got = fread(devices, sizeof(devices), 1, fp);
		fclose(fp);
		if (got == 1) {
			return;
		}
	}
	memset(devices, 0, sizeof(devices));
	for (i = 0; i < DEVICE_MAX; i++) {
		devices[i].eeprom[OFFSET_EXTEND_ID] = 1;
		devices[i].eeprom[OFFSET_DISP_TYPE] = 0x10;
		devices[i].link.ucEnumID = (unsigned char)i;
	}
}

static BOOL SaveState(void)
{
	BOOL ret = FALSE;
	FILE *fp = fopen(statePath, "wb");
	if (fp != NULL) {
		ret = (fwrite(devices, sizeof(devices), 1, fp) == 1);
		fclose(fp);
	}
	return ret;
}

/* Loads the state and returns the display at index, or NULL when there is none. */
static DEVICE *Device(int index)
{
	if (index < 0 || index >= DeviceNum()) {
		return NULL;
	}
	LoadState();
	return &devices[index];
}

static BOOL IsPressed(void)
{
	return (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
}

/* Panel i is the one on display i. */
static void TouchInstance(int index, char *path)
{
	snprintf(path, PATH_SIZE, "HID\\DISPAPI_STUB_TOUCH\\%d", index);
}

BOOL WINAPI DllMain(HINSTANCE hinst, DWORD reason, LPVOID reserved)
{
	char *sep;
	(void)reserved;
	if (reason == DLL_PROCESS_ATTACH) {
		GetModuleFileNameA(hinst, statePath, MAX_PATH);
		sep = strrchr(statePath, '\\');
		strcpy(sep != NULL ? sep + 1 : statePath, "DispApi.dat");
	}
	return TRUE;
}

DLLEXPORT BOOL DispApiInit(void)
{
	return TRUE;
}

DLLEXPORT BOOL DispApiDestroy(void)
{
	return TRUE;
}

DLLEXPORT BOOL DispDeviceGetPortNum(unsigned int *count)
{
	*count = (unsigned int)DeviceNum();
	return TRUE;
}

DLLEXPORT BOOL DispDeviceGetLinkTable(DISP_DEV_TABLE *table, unsigned int count)
{
	unsigned int i;
	if (count == 0 || count > (unsigned int)DeviceNum()) {
		return FALSE;
	}
	LoadState();
	for (i = 0; i < count; i++) {
		table[i] = devices[i].link;
	}
	return TRUE;
}

DLLEXPORT BOOL DispDeviceSetLinkTable(const DISP_DEV_TABLE *table, unsigned int count)
{
	unsigned int i;
	if (count == 0 || count > (unsigned int)DeviceNum()) {
		return FALSE;
	}
	LoadState();
	for (i = 0; i < count; i++) {
		devices[i].link = table[i];
	}
	return SaveState();
}

static BOOL EepromRange(int dataNo, int offset, int size)
{
	return dataNo == CONFIG_INFO && offset >= 0 && size >= 0 && offset <= EEPROM_SIZE - size;
}

DLLEXPORT BOOL DispReadEEPROMDataEx(int index, int dataNo, int offset, int size, void *buf)
{
	DEVICE *dev = Device(index);
	if (dev == NULL || !EepromRange(dataNo, offset, size)) {
		return FALSE;
	}
	memcpy(buf, dev->eeprom + offset, size);
	return TRUE;
}

DLLEXPORT BOOL DispWriteEEPROMDataEx(int index, int dataNo, int offset, int size, const void *buf)
{
	DEVICE *dev = Device(index);
	if (dev == NULL || !EepromRange(dataNo, offset, size)) {
		return FALSE;
	}
	memcpy(dev->eeprom + offset, buf, size);
	return SaveState();
}

DLLEXPORT BOOL DispSetBLBrightnessEx(int index, int id, int value)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	dev->blId = id;
	dev->blValue = value;
	return SaveState();
}

DLLEXPORT BOOL DispGetBLBrightnessEx(int index, int *id, int *value)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	*id = dev->blId;
	*value = dev->blValue;
	return TRUE;
}

DLLEXPORT BOOL DispSaveBLBrightnessEx(int index)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	dev->eeprom[OFFSET_BOOT_BRIGHT] = (unsigned char)dev->blValue;
	return SaveState();
}

DLLEXPORT BOOL DispGetVersionEx(int index, char *buf)
{
	if (Device(index) == NULL) {
		return FALSE;
	}
	strcpy(buf, "1.00");
	return TRUE;
}

DLLEXPORT BOOL DispCPUResetEx(int index)
{
	return Device(index) != NULL;
}

DLLEXPORT BOOL DispGetLEDInfoEx(int index, DISP_LED_STATE *state)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	*state = dev->led;
	return TRUE;
}

DLLEXPORT BOOL DispSetLEDInfoEx(int index, const DISP_LED_STATE *state)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	dev->led = *state;
	return SaveState();
}

DLLEXPORT BOOL DispSetLEDColorEx(int index, int color)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	dev->led.iColor = color;
	return SaveState();
}

/* One touch panel for each display. */
DLLEXPORT int iTpcCtrlGetNum(void)
{
	return DeviceNum();
}

DLLEXPORT int iTpcCtrlOpen(void)
{
	return DeviceNum();
}

DLLEXPORT BOOL iTpcCtrlClose(void)
{
	return TRUE;
}

DLLEXPORT BOOL iTpcCtrlGetTouchData(int index, ST_TOUCH_DATA_ *data)
{
	if (index < 0 || index >= DeviceNum()) {
		return FALSE;
	}
	data->bStatus = IsPressed();
	return TRUE;
}

DLLEXPORT BOOL iTpcCtrlGetTouchInstance(int index, char *path)
{
	if (index < 0 || index >= DeviceNum()) {
		return FALSE;
	}
	TouchInstance(index, path);
	return TRUE;
}

DLLEXPORT BOOL TpFilterOpen(void)
{
	return TRUE;
}

DLLEXPORT BOOL TpFilterClose(void)
{
	return TRUE;
}

/* The panel that the filter assigned to the display, empty when none. */
DLLEXPORT BOOL TpFilterGetDeviceInstPath(unsigned char index, char *path)
{
	DEVICE *dev = Device(index);
	if (dev == NULL) {
		return FALSE;
	}
	strcpy(path, dev->filterPath);
	return TRUE;
}

/* Waits for a touch (press, then release) until the timeout, assigns the display's panel and
 * reports the result; TpFilterCancelScreenNo ends the wait with no report. */
static DWORD WINAPI FilterWaitThread(LPVOID param)
{
	FILTER_WAIT wait = *(FILTER_WAIT *)param;
	DWORD start = GetTickCount();
	BOOL pressed = FALSE;
	HeapFree(GetProcessHeap(), 0, param);
	while (GetTickCount() - start < (DWORD)wait.timeoutMs) {
		if (filterCancel) {
			return 0;
		}
		if (IsPressed()) {
			pressed = TRUE;
		} else if (pressed) {
			DEVICE *dev = Device(wait.index);
			if (dev != NULL) {
				TouchInstance(wait.index, dev->filterPath);
				SaveState();
			}
			wait.callback(dev != NULL);
			return 0;
		}
		Sleep(10);
	}
	wait.callback(FALSE);
	return 0;
}

DLLEXPORT BOOL TpFilterAssigneScreenNo(unsigned char index, int timeoutMs, FindedTouchPanel callback)
{
	HANDLE thread;
	FILTER_WAIT *wait;
	if (index >= DeviceNum() || callback == NULL) {
		return FALSE;
	}
	wait = (FILTER_WAIT *)HeapAlloc(GetProcessHeap(), 0, sizeof(FILTER_WAIT));
	if (wait == NULL) {
		return FALSE;
	}
	wait->index = index;
	wait->timeoutMs = timeoutMs;
	wait->callback = callback;
	filterCancel = 0;
	thread = CreateThread(NULL, 0, FilterWaitThread, wait, 0, NULL);
	if (thread == NULL) {
		HeapFree(GetProcessHeap(), 0, wait);
		return FALSE;
	}
	CloseHandle(thread);
	return TRUE;
}

DLLEXPORT BOOL TpFilterCancelScreenNo(void)
{
	filterCancel = 1;
	return TRUE;
}

/* There are no touch coordinates here to map, so the calibration is only checked for its display. */
DLLEXPORT BOOL TpFilterSetCoordOffset(unsigned char index, const TPFILTER_CALIBRATE *calibrate)
{
	return calibrate != NULL && Device(index) != NULL;
}

/* command 1 starts and 2 stops the touch service; there is no service here to act on. */
DLLEXPORT BOOL TouchServiceControl(int command)
{
	return command == 1 || command == 2;
}

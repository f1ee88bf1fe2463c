/* Stand-in for Silicon Labs' CP210xRuntime.dll GPIO latch calls, on the latch file that the
 * Kernel32 stand-in's CreateFile opened: byte 0 is the latch, byte 1 counts releases (0 to 1)
 * of the RESET pin (bit 2), so the drive stand-in sees even a microsecond reset pulse. */
#include <stdint.h>
#include <sys/file.h>
#include <unistd.h>

#define CP210x_SUCCESS 0x00
#define CP210x_DEVICE_IO_FAILED 0x03
#define RESET_PIN 0x04

int CP210xRT_ReadLatch(intptr_t handle, unsigned char *latch)
{
	return pread((int)handle, latch, 1, 0) == 1 ? CP210x_SUCCESS : CP210x_DEVICE_IO_FAILED;
}

/* Changes only the bits set in mask. */
int CP210xRT_WriteLatch(intptr_t handle, unsigned char mask, unsigned char latch)
{
	unsigned char state[2];
	int status = CP210x_DEVICE_IO_FAILED;
	flock((int)handle, LOCK_EX);
	if (pread((int)handle, state, 2, 0) == 2)
	{
		unsigned char new_latch = (state[0] & ~mask) | (latch & mask);
		if (!(state[0] & RESET_PIN) && (new_latch & RESET_PIN))
			state[1]++;
		state[0] = new_latch;
		if (pwrite((int)handle, state, 2, 0) == 2)
			status = CP210x_SUCCESS;
	}
	flock((int)handle, LOCK_UN);
	return status;
}

/* Stand-in for the two Windows Kernel32 calls the program makes on a CP210x bridge:
 * CreateFile("\\.\COMn") opens the bridge's GPIO latch, the file $COMPORT_DIR/COMn.latch
 * (byte 0 the latch, all pins high when new; byte 1 counts releases of the RESET pin), and
 * returns its descriptor as the handle; a port that is not attached gives the invalid handle. */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)

intptr_t CreateFile(const char *file_name, unsigned int access, unsigned int share, int security,
	unsigned int disposition, int flags, intptr_t template_file)
{
	const char *dir = getenv("COMPORT_DIR");
	const char *port = strrchr(file_name, '\\');
	char path[4096];
	struct stat st;
	int fd;
	port = port ? port + 1 : file_name;
	if (dir == NULL || strncmp(port, "COM", 3) != 0)
		return INVALID_HANDLE_VALUE;
	snprintf(path, sizeof(path), "%s/%s", dir, port);
	if (stat(path, &st) != 0)
		return INVALID_HANDLE_VALUE;
	snprintf(path, sizeof(path), "%s/%s.latch", dir, port);
	fd = open(path, O_RDWR | O_CREAT, 0644);
	if (fd < 0)
		return INVALID_HANDLE_VALUE;
	if (lseek(fd, 0, SEEK_END) < 2)
	{
		unsigned char fresh[2] = { 0xFF, 0x00 };
		pwrite(fd, fresh, 2, 0);
	}
	return fd;
}

void CloseHandle(intptr_t handle)
{
	close((int)handle);
}

/* Stand-in for Silicon Labs' CP210xManufacturing.dll: every serial port COMn (COM and digits,
 * nothing else) in $COMPORT_DIR is one attached CP210x USB-to-UART bridge, in port number order;
 * none when COMPORT_DIR is unset. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CP210x_SUCCESS 0x00
#define CP210x_DEVICE_NOT_FOUND 0xFF
#define CP210x_INVALID_PARAMETER 0x02
#define CP210x_MAX_DEVICE_STRLEN 256

static int port_number(const char *name)
{
	if (strncmp(name, "COM", 3) != 0 || name[3] == '\0')
		return -1;
	for (const char *c = name + 3; *c; c++)
		if (*c < '0' || *c > '9')
			return -1;
	return atoi(name + 3);
}

static int compare_ports(const void *a, const void *b)
{
	return *(const int *)a - *(const int *)b;
}

/* The attached ports' numbers, sorted; returns how many (at most max). */
static int attached_ports(int *ports, int max)
{
	const char *dir_name = getenv("COMPORT_DIR");
	DIR *dir = dir_name ? opendir(dir_name) : NULL;
	struct dirent *entry;
	int count = 0;
	if (dir == NULL)
		return 0;
	while ((entry = readdir(dir)) != NULL && count < max)
		if (port_number(entry->d_name) >= 0)
			ports[count++] = port_number(entry->d_name);
	closedir(dir);
	qsort(ports, count, sizeof(int), compare_ports);
	return count;
}

int CP210x_GetNumDevices(unsigned int *num_devices)
{
	int ports[256];
	*num_devices = attached_ports(ports, 256);
	return CP210x_SUCCESS;
}

/* flags: 0 serial number, 1 description, 2 full device path. */
int CP210x_GetProductString(unsigned int device_num, char *device_string, unsigned int flags)
{
	int ports[256];
	int count = attached_ports(ports, 256);
	if (device_num >= (unsigned int)count)
		return CP210x_DEVICE_NOT_FOUND;
	switch (flags)
	{
	case 0:
		snprintf(device_string, CP210x_MAX_DEVICE_STRLEN, "%04d", ports[device_num]);
		break;
	case 1:
		snprintf(device_string, CP210x_MAX_DEVICE_STRLEN, "CP210x USB to UART Bridge Controller");
		break;
	case 2:
		snprintf(device_string, CP210x_MAX_DEVICE_STRLEN,
			"\\\\?\\USB#VID_10C4&PID_EA60#COM%d#{a2a39220-39f4-4b88-aecb-3d86a35dc748}", ports[device_num]);
		break;
	default:
		return CP210x_INVALID_PARAMETER;
	}
	return CP210x_SUCCESS;
}

#!/bin/sh
# Starts the program (bin/ZalneTro.exe) with the drive stand-in on a virtual serial cable: makes a
# temporary COMPORT_DIR, starts socat (COM4 <-> drive) and DriveStandIn.exe as COM4 on a copy of
# stubs/Drive/sample-drive.txt, then runs `mono ZalneTro.exe [ARGS...]` from bin/. When the program
# ends it stops the drive and socat and removes the temporary folder.
# The drive's printout goes to the terminal, or to the file $DRIVE_LOG when that is set.
# It builds them first (hex2000 builds the program and its other stand-ins).
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
bin="$root/bin"
dotnet build "$root/stubs/hex2000" -nologo -v q && dotnet build "$root/stubs/Drive" -nologo -v q || exit 1

COMPORT_DIR=$(mktemp -d "${TMPDIR:-/tmp}/zalnetro.XXXXXX") || exit 1
MONO_REGISTRY_PATH="$COMPORT_DIR/registry"
MONO_IOMAP=all
export COMPORT_DIR MONO_REGISTRY_PATH MONO_IOMAP

socat_pid=
drive_pid=
program_pid=
cleanup() {
	[ -n "$program_pid" ] && kill "$program_pid" 2>/dev/null
	[ -n "$drive_pid" ] && kill "$drive_pid" 2>/dev/null
	[ -n "$socat_pid" ] && kill "$socat_pid" 2>/dev/null
	wait 2>/dev/null
	rm -rf "$COMPORT_DIR"
}
trap cleanup EXIT
trap 'exit 130' INT TERM HUP

cp "$root/stubs/Drive/sample-drive.txt" "$COMPORT_DIR/drive.txt" || exit 1
socat "pty,link=$COMPORT_DIR/COM4,raw,echo=0" "pty,link=$COMPORT_DIR/drive,raw,echo=0" &
socat_pid=$!
n=0
while [ ! -e "$COMPORT_DIR/COM4" ] || [ ! -e "$COMPORT_DIR/drive" ]; do
	n=$((n + 1))
	[ $n -gt 100 ] && { echo "run-with-drive: socat did not make the serial pair" >&2; exit 1; }
	sleep 0.1
done

if [ -n "${DRIVE_LOG:-}" ]; then
	mono "$bin/DriveStandIn.exe" "$COMPORT_DIR/drive" COM4 "$COMPORT_DIR/drive.txt" >"$DRIVE_LOG" 2>&1 &
else
	mono "$bin/DriveStandIn.exe" "$COMPORT_DIR/drive" COM4 "$COMPORT_DIR/drive.txt" &
fi
drive_pid=$!
# the drive has registered its port once the registry value exists
n=0
while ! grep -qs PortName "$MONO_REGISTRY_PATH"/LocalMachine/system/currentcontrolset/enum/usb/*/com4/*/values.xml; do
	n=$((n + 1))
	kill -0 "$drive_pid" 2>/dev/null || { echo "run-with-drive: the drive stand-in stopped" >&2; exit 1; }
	[ $n -gt 300 ] && { echo "run-with-drive: the drive did not register its port" >&2; exit 1; }
	sleep 0.1
done

# the program runs in the background so that a signal to this script ends it as well
cd "$bin" || exit 1
mono ZalneTro.exe "$@" &
program_pid=$!
wait "$program_pid"
status=$?
program_pid=
exit $status

#!/usr/bin/env bash
# Starts the program against the bootloader stand-in, which runs on the device end of a virtual
# serial cable whose other end is /dev/ttyUSB90, and prints its lines here. The arguments are the
# stand-in's protocol: <address bytes> <words per frame>, or "word" for the PIC16F873.
set -eu
cd "$(dirname "$0")/.."
dotnet build src -v q -nologo
dotnet build stubs/Bootloader -v q -nologo
. stubs/desktop.sh
socat pty,raw,echo=0,link=/dev/ttyUSB90 pty,raw,echo=0,link=/dev/bootloader90 & started="$! $started"
while [ ! -e /dev/ttyUSB90 ] || [ ! -e /dev/bootloader90 ]; do sleep 0.1; done
export LD_PRELOAD="$PWD/stubs/ptyserial.so"
mono stubs/Bootloader/bin/Debug/net48/Bootloader.exe /dev/bootloader90 "$@" & started="$! $started"
mono src/bin/Debug/net48/ReprogramFlash_CS.exe

#!/usr/bin/env bash
# Installs what the tests need, builds them and runs them under Mono on a display.
set -eu
cd "$(dirname "$0")"
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil xvfb openbox socat >/dev/null
dotnet build tests
. stubs/desktop.sh
LD_PRELOAD="$PWD/stubs/ptyserial.so" mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll

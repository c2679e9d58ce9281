#!/usr/bin/env bash
# Builds every project and runs all the tests under Mono, with the stand-ins of stubs/ in place:
# xdg-open first on PATH, the modem-signals stand-in preloaded, and a virtual display for WinForms.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/serial/tiocm.so stubs/serial/tiocm.c -ldl
export PATH="$PWD/stubs/bin:$PATH"
export LD_PRELOAD="$PWD/stubs/serial/tiocm.so"
xvfb-run -a dotnet test SELROMEX.sln "$@"

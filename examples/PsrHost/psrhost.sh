#!/usr/bin/env bash
# Starts PsrHost with what it needs: the services of stubs/services.sh (database psr) and a build of the host.
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
bash "$root/stubs/services.sh" start >&2
exe="$root/examples/PsrHost/bin/Debug/net48/PsrHost.exe"
[ -f "$exe" ] || dotnet build "$root/examples/PsrHost/PsrHost.csproj" -nologo -v q >&2
MONO_IOMAP=all exec mono "$exe" "$@"

#!/usr/bin/env bash
# Builds everything from a clean clone and runs every test under Mono: starts PostgreSQL and the
# stand-ins the tests need (stubs/services.sh, on the test database psr_test), and stops what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
running=$(pg_lsclusters -h | awk '$1 == "15" && $2 == "main" && $4 == "online"')
bash stubs/services.sh start psr_test 8766
finish() {
    kill "$(cat /tmp/telvovio-opendata-8766.pid)" 2>/dev/null || true
    rm -f /tmp/telvovio-opendata-8766.pid
    [ -n "$running" ] || pg_ctlcluster 15 main stop
}
trap finish EXIT
if ! command -v chromium >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq chromium >/dev/null
fi
dotnet build Telvovio.Psr.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export TELVOVIO_SETTINGS="$root/tests/telvovio.settings.json" MONO_IOMAP=all
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Telvovio.Psr.Tests.dll -parallel none -noappdomain

#!/usr/bin/env bash
# The project's test command: builds the solution, runs the xunit tests under Mono and Xvfb,
# and closes with the line "N passed, N failed". Exits non-zero on any failure.
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
if ! dotnet build ZalbemexDbTools.sln -nologo -v q; then
  echo "0 passed, 1 failed"
  exit 1
fi
# The SQL Server stand-in (stubs/SqlServerStub) on loopback, for the tests that connect.
export SQLSTUB_SERVER=127.0.0.1,${SQLSTUB_PORT:-14333}
data=$(mktemp -d)
dotnet build stubs/SqlServerStub -nologo -v q >/dev/null || { echo "0 passed, 1 failed"; exit 1; }
dotnet stubs/SqlServerStub/bin/Debug/net10.0/SqlServerStub.dll --port "${SQLSTUB_PORT:-14333}" --data "$data" \
  --database Sales --database Inventory --servername stubhost \
  --login sa:Secret1:sysadmin --login security:Sec1:securityadmin &
stub=$!
trap 'kill $stub 2>/dev/null; rm -rf "$data"' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/${SQLSTUB_PORT:-14333}) 2>/dev/null && break; sleep 0.2; done
xml=$(mktemp)
timeout 1200 xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/ZalbemexDbTools.Tests/bin/Debug/net48/ZalbemexDbTools.Tests.dll -parallel none -xml "$xml"
rc=$?
passed=$(grep -o ' passed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
failed=$(grep -o ' failed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
errors=$(grep -o ' errors="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
rm -f "$xml"
failed=$(( ${failed:-1} + ${errors:-0} ))
echo "${passed:-0} passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]

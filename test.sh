#!/bin/bash
# Builds the solution and runs every test under Mono inside Xvfb; ends with "N passed, N failed".
set -e
cd "$(dirname "$0")"
dotnet build LTPAnalyzer.sln -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Release/LTPAnalyzer.Tests.dll -parallel none -noshadow | tee /tmp/ltp-test.log
status=${PIPESTATUS[0]}
summary=$(grep -E "^=== TEST EXECUTION SUMMARY ===" -A 3 /tmp/ltp-test.log | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" | tail -1)
total=$(echo "$summary" | sed -E 's/Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -z "$total" ] && { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]

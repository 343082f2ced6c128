#!/bin/sh
# Builds every project of the solution, then runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build BelviLix.sln -c Release -nologo -v quiet
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
xvfb-run -a mono "$runner" tests/BelviLix.Plugins.Tests/bin/Release/net48/BelviLix.Plugins.Tests.dll -nocolor -noshadow > test-output.txt 2>&1
status=$?
set -e
cat test-output.txt
summary=$(grep -E "Total: [0-9]+" test-output.txt | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((${total:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${failed:-0} + ${errors:-0})) failed"
exit $status

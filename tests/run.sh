#!/bin/bash
# Builds the program and its tests, then runs every test under Xvfb (GL tests need a display).
# Prints xunit's summary and a closing line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
dotnet build tests/OTK3.Tests.csproj -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/OTK3.Tests.dll -noappdomain -parallel none -noshadow "$@" | tee $log
rc=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' $log | tail -1 |
	awk '{ print $1-$2-$3-$4 " passed, " $2+$3 " failed, " $4 " skipped" }'
rm -f $log
exit $rc

#!/bin/bash
# Builds the program and its tests, then runs every test under Xvfb (GL tests need a display).
# Prints xunit's summary and a closing line "N passed, N failed".
cd "$(dirname "$0")/.."
dotnet build tests/OTK3.Tests.csproj -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/OTK3.Tests.dll -noappdomain -parallel none -noshadow "$@" > $log 2>&1 &
run=$!
tail -n +1 -f --pid=$run $log &
# Mono's SoundPlayer loops on in pool threads when there is no sound device, and Mono then may wait
# for them at exit: a runner still there 30 s after its summary is ended, and the summary decides.
waited=0
while kill -0 $run 2>/dev/null; do
	sleep 1
	grep -q "=== TEST EXECUTION SUMMARY ===" $log && ((++waited > 30)) && pkill -KILL -P $run -x mono
done
wait $run
rc=$?
sleep 1
counts=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' $log | tail -1)
((waited > 30)) && { [ -n "$counts" ] && awk '{ exit $2 + $3 > 0 }' <<< "$counts"; rc=$?; }
awk '{ print $1-$2-$3-$4 " passed, " $2+$3 " failed, " $4 " skipped" }' <<< "$counts"
rm -f $log
exit $rc

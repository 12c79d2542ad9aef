#!/usr/bin/env bash
# Installs what is missing (apt-get, as root), builds DalviLio with its tests and runs the tests
# under mono.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-devel libgdiplus openssh-server; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build tests/DalviLio.Tests -c Release

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/DalviLio.Tests/bin/Release/net48/DalviLio.Tests.dll -noshadow -parallel none | tee /tmp/dalvilio-tests.log
status=${PIPESTATUS[0]}
set -e
# The summary in the plain form: N passed, N failed.
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/dalvilio-tests.log | tail -n 1 \
    | awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }'
exit "$status"

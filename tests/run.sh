#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/IPFilter.Tests.csproj -nologo -v q
# The registry, the traffic file of the driver's stand-in and the log files go to a fresh folder.
work=$(mktemp -d)
export MONO_REGISTRY_PATH="$work/registry" IPFILTER_TRAFFIC="$work/traffic.txt"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tests="$PWD/tests/bin/Debug/net48/IPFilter.Tests.dll"
cd "$work"
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "$tests" -noshadow -appdomains denied -parallel none

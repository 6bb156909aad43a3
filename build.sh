#!/usr/bin/env bash
# Builds Maestro Connector, its stand-ins and its tests, then runs the tests against the stand-ins
# (under Xvfb when there is no display).
set -e
here=$(cd "$(dirname "$0")" && pwd)
cd "$here"
for project in src stubs/MaestroServer tests; do dotnet build "$project" -nologo -v quiet -clp:ErrorsOnly; done
gcc -shared -fPIC -o stubs/libuser32.so stubs/native/user32.c
gcc -shared -fPIC -o stubs/libWININET.so stubs/native/wininet.c
# Under Mono another process is known by its binary's name: the program runs through a copy of
# mono named after it, so that a second start finds the first.
for out in src/bin/Debug/net48 tests/bin/Debug/net48; do cp --remove-destination "$(readlink -f "$(command -v mono)")" "$out/MaestroConnector"; done
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cp "$packages/xunit.runner.console/2.9.3/tools/net462/"* tests/bin/Debug/net48/
stubs/cert.sh

pids=""
trap 'kill $pids 2>/dev/null || true' EXIT
if [ -z "$DISPLAY" ]; then
    Xvfb :98 -screen 0 1024x768x24 >/dev/null 2>&1 &
    pids="$!"
    export DISPLAY=:98
fi
export http_proxy=http://127.0.0.1:17780 MONO_IOMAP=all LD_LIBRARY_PATH="$here/stubs" PATH="$here/stubs:$PATH"
(cd stubs && exec mono MaestroServer/bin/Debug/net48/MaestroServer.exe "$here/stubs" </dev/null >"$here/tests/bin/server.log" 2>&1) &
pids="$pids $!"
until (echo > /dev/tcp/127.0.0.1/17780) 2>/dev/null; do sleep 0.2; done
cd tests/bin/Debug/net48
mono xunit.console.exe MaestroConnector.Tests.dll -noshadow -noappdomain

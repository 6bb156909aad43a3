#!/usr/bin/env bash
# Starts the stand-ins of stubs/ and then Maestro Connector from its output folder (build it first
# with ./build.sh). This terminal becomes the stand-in servers' console: type "stream KEY",
# "artwork KEY", "heartbeat" or "drop" here; Ctrl-C stops the servers.
set -e
here=$(cd "$(dirname "$0")" && pwd)
"$here/stubs/cert.sh"
if [ -z "$DISPLAY" ]; then
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
    export DISPLAY=:97
fi
export http_proxy=http://127.0.0.1:17780 MONO_IOMAP=all LD_LIBRARY_PATH="$here/stubs" PATH="$here/stubs:$PATH"
(
    until (echo > /dev/tcp/127.0.0.1/17780) 2>/dev/null; do sleep 0.2; done
    # The program runs through a copy of mono named after it, so that a second start finds the first.
    cd "$here/src/bin/Debug/net48" && exec ./MaestroConnector MaestroConnector.exe
) &
cd "$here/stubs" && exec mono MaestroServer/bin/Debug/net48/MaestroServer.exe "$here/stubs"

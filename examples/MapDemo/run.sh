#!/usr/bin/env bash
# Builds MapDemo and the stand-in map services (stubs/TileServer), starts the stand-in on 127.0.0.1
# and runs the demo through it as its HTTP proxy; the stand-in stops when the demo closes.
# The demo needs a display: on a machine without one, run this under `xvfb-run -a`.
# Usage: bash examples/MapDemo/run.sh [lon lat zoom]   (PORT picks the stand-in's port, 8123 by default)
set -euo pipefail
cd "$(dirname "$0")/../.."
port="${PORT:-8123}"

dotnet build examples/MapDemo/MapDemo.csproj -nologo -v q
dotnet build stubs/TileServer/TileServer.csproj -nologo -v q

mono stubs/TileServer/bin/Debug/net48/TileServer.exe "$port" &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
for _ in $(seq 50); do
  (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.2
done

MONO_IOMAP=all http_proxy="http://127.0.0.1:$port" mono examples/MapDemo/bin/Debug/net48/MapDemo.exe "$@"

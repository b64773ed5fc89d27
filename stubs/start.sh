#!/usr/bin/env bash
# The start with its stand-ins: maps the host names (stubs/hosts.sh), starts the stand-in servers
# in the background (their log goes to $STANDIN_LOG), makes this machine trust their certificate,
# and runs the example start (host/) in the foreground; the servers stop when it ends.
# Usage: bash stubs/start.sh [server options]   (e.g. --redirect dev1.game-server.example)
set -euo pipefail
export NO_PROXY="${NO_PROXY:+$NO_PROXY,}.example" no_proxy="${no_proxy:+$no_proxy,}.example"
cd "$(dirname "$0")/.."
dotnet build stubs/Servers/Servers.csproj -nologo -v q >/dev/null
dotnet build host/Host.csproj -nologo -v q >/dev/null
bash stubs/hosts.sh >/dev/null
cert="${STANDIN_CERT:-$HOME/.local/share/arena-standin/standin.crt}"
log="${STANDIN_LOG:-/tmp/arena-standin.log}"
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll --cert "$cert" "$@" >"$log" 2>&1 &
servers=$!
trap 'kill $servers 2>/dev/null || true' EXIT
bash stubs/hosts.sh --trust "$cert" >/dev/null
dotnet host/bin/Debug/net10.0/Host.dll

#!/usr/bin/env bash
# The test command: maps the host names (stubs/hosts.sh), makes this machine trust the stand-in's
# certificate (the log upload goes over HTTPS), then builds and runs the tests. Run as root.
set -euo pipefail
export NO_PROXY="${NO_PROXY:+$NO_PROXY,}.example" no_proxy="${no_proxy:+$no_proxy,}.example"
cd "$(dirname "$0")/.."
bash stubs/hosts.sh
cert="${STANDIN_CERT:-$HOME/.local/share/arena-standin/standin.crt}"
dotnet run --project stubs/Servers -- --cert-only --cert "$cert" >/dev/null
bash stubs/hosts.sh --trust "$cert"
dotnet test tests/Tests.csproj "$@"

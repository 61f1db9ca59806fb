#!/usr/bin/env bash
# Starts the game: the server stand-in in the background, then the host, which reads one tap a
# line from standard input (see README.md). Build output and the server's output go to stderr.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build host -v q -nologo >&2
dotnet build stubs/Server -v q -nologo >&2
dotnet run --no-build --project stubs/Server >&2 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until (echo > "/dev/tcp/127.0.0.1/${ALLEREN_SERVER_PORT:-8642}") 2>/dev/null; do sleep 0.2; done
dotnet run --no-build --project host

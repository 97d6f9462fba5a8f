#!/usr/bin/env bash
# Starts the app on the phone stand-in (stubs/RendaNixHost) with the backend replacement (stubs/RendaNixServer) beside it:
# the server on a free loopback port, http_proxy pointed at it for the app alone, and the server's console (PINs "sent" by
# mail or text, site pings) on stderr. Commands come from stdin, one a line (help lists them); the server stops at the end.
# Example: bash stubs/RendaNixHost/run.sh [properties-file]     (Application.Properties are kept there between starts)
set -e
root="$(cd "$(dirname "$0")/../.." && pwd)"
art="${ARTIFACTS_PATH:-/tmp/art-rendanix}"
work="$(mktemp -d)"
trap 'kill $server 2>/dev/null; rm -rf "$work"' EXIT
for p in RendaNixServer RendaNixHost; do
  dotnet build "$root/stubs/$p/$p.csproj" --artifacts-path "$art" -v q -nologo >"$work/build.log" || { cat "$work/build.log"; exit 1; }
done
dotnet "$art/bin/RendaNixServer/debug/RendaNixServer.dll" 0 > >(tee "$work/server.log" >&2) 2>&1 &
server=$!
for _ in $(seq 100); do grep -q listening "$work/server.log" && break; sleep 0.2; done
port="$(sed -n 's/.*127\.0\.0\.1:\([0-9]*\).*/\1/p' "$work/server.log" | head -1)"
[ -n "$port" ] || { cat "$work/server.log"; exit 1; }
http_proxy="http://127.0.0.1:$port" dotnet "$art/bin/RendaNixHost/debug/RendaNixHost.dll" "$@"

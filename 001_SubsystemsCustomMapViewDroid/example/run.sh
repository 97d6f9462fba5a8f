#!/usr/bin/env bash
# Runs the map-view library's example on the place names given, against the Google Maps replacement
# (stubs/GoogleMapsServer) on this machine: it starts the replacement, which makes its certificate,
# points https_proxy and SSL_CERT_FILE at it for the example alone, and stops it afterwards.
# Example: bash 001_SubsystemsCustomMapViewDroid/example/run.sh "Eiffel Tower" "Louvre Museum"
set -e
root="$(cd "$(dirname "$0")/../.." && pwd)"
art="${ARTIFACTS_PATH:-/tmp/art-customMapViewDroid}"
work="$(mktemp -d)"
dotnet build "$root/stubs/GoogleMapsServer/GoogleMapsServer.csproj" --artifacts-path "$art" -v q -nologo >/dev/null
dotnet build "$root/001_SubsystemsCustomMapViewDroid/example/CustomMapViewDroid.Example.csproj" --artifacts-path "$art" -v q -nologo >/dev/null
dotnet "$art/bin/GoogleMapsServer/debug/GoogleMapsServer.dll" --cert "$work/maps.pem" >"$work/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$work"' EXIT
for _ in $(seq 100); do grep -q listening "$work/server.log" && break; sleep 0.2; done
port="$(sed -n 's/.*127\.0\.0\.1:\([0-9]*\);.*/\1/p' "$work/server.log")"
[ -n "$port" ] || { cat "$work/server.log"; exit 1; }
https_proxy="http://127.0.0.1:$port" SSL_CERT_FILE="$work/maps.pem" \
  dotnet "$art/bin/CustomMapViewDroid.Example/debug/CustomMapViewDroid.Example.dll" "$@"

#!/usr/bin/env bash
# Starts an app in the device host (stubs/AndroidHost), with the server stand-in in the background
# on 127.0.0.1:5080 (the address in the apps' embedded config). A person's actions are read from
# standard input (`show`, `tap ID`, ..., `quit`); see stubs/AndroidHost/README.md.
#   ./start.sh phone|realwear [AndroidHost options, e.g. --intent-data workfloplus://...]
# App data and the server's state are kept under $TMPDIR between runs (WORKFLOPLUS_DATA and
# WORKFLOPLUS_STATE override them); the server's log is beside the app data. A server stand-in
# already on the port is used as it is.
set -euo pipefail
cd "$(dirname "$0")"

app="${1:-}"
case "$app" in
    phone) project=WorkfloPlus.Droid ;;
    realwear) project=WorkfloPlus.Realwear; export ANDROID_MANUFACTURER="${ANDROID_MANUFACTURER:-RealWear}" ;;
    *) echo "usage: ./start.sh phone|realwear [AndroidHost options]" >&2; exit 2 ;;
esac
shift

port=5080
tmp="${TMPDIR:-/tmp}"
data="${WORKFLOPLUS_DATA:-$tmp/workfloplus-$app}"
state="${WORKFLOPLUS_STATE:-$tmp/workfloplus-server-$port}"
mkdir -p "$data"

for p in stubs/Server/Server.csproj stubs/AndroidHost/AndroidHost.csproj "$project/$project.csproj"; do
    dotnet build "$p" -nologo -v q > "$data/build.log" 2>&1 || { cat "$data/build.log" >&2; exit 1; }
done

if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    # A server stand-in already there (another start) is used as it is; anything else is in the way.
    if curl -sf "http://127.0.0.1:$port/.well-known/openid-configuration" | grep -q ServiceBase; then
        echo "using the server stand-in already on 127.0.0.1:$port" >&2
    else
        echo "port $port is in use: stop what runs there (the app's config names this port)" >&2
        exit 1
    fi
else
    dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port "$port" --state "$state" > "$data/server.log" 2>&1 &
    server=$!
    trap 'kill "$server" 2>/dev/null; wait "$server" 2>/dev/null' EXIT
    for _ in $(seq 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
        kill -0 "$server" 2>/dev/null || { cat "$data/server.log" >&2; exit 1; }
        sleep 0.2
    done
fi

export WORKFLOPLUS_SERVER="http://127.0.0.1:$port/"
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll --app "$project/bin/Debug/net10.0/$project.dll" --data "$data" "$@"

#!/usr/bin/env bash
# Starts the program: builds the local API server (stubs/ApiServer) and the console host (stubs/Host),
# runs the server on 127.0.0.1:$PORT (5080) in the background, points the app at it and runs the host
# in the foreground. Settings: PORT, IXVABEX_DATA_DIR (the app's store, default ./.data), BUILD_DIR
# (build output, default ./.build); the server keeps its data in $IXVABEX_DATA_DIR/server-state.json
# between runs; the other IXVABEX_* settings pass through to the host.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
PORT="${PORT:-5080}"
BUILD_DIR="${BUILD_DIR:-$PWD/.build}"
export IXVABEX_DATA_DIR="${IXVABEX_DATA_DIR:-$PWD/.data}"
export IXVABEX_API_BASE_URL="http://127.0.0.1:$PORT"
mkdir -p "$IXVABEX_DATA_DIR"

for project in stubs/ApiServer/ApiServer.csproj stubs/Host/Host.csproj; do
    dotnet build "$project" --artifacts-path "$BUILD_DIR" -v q -nologo -clp:"ErrorsOnly;NoSummary" >&2 || { echo "build failed: $project" >&2; exit 1; }
done

dotnet "$BUILD_DIR/bin/ApiServer/debug/ApiServer.dll" --urls "$IXVABEX_API_BASE_URL" --state "$IXVABEX_DATA_DIR/server-state.json" > "$IXVABEX_DATA_DIR/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null && wait $SERVER 2>/dev/null || true' EXIT

for _ in $(seq 1 100); do
    if curl -s -o /dev/null "$IXVABEX_API_BASE_URL/"; then
        break
    fi
    kill -0 $SERVER 2>/dev/null || { echo "the server stopped; see $IXVABEX_DATA_DIR/server.log" >&2; exit 1; }
    sleep 0.2
done
echo "server on $IXVABEX_API_BASE_URL (log: $IXVABEX_DATA_DIR/server.log), store in $IXVABEX_DATA_DIR" >&2

dotnet "$BUILD_DIR/bin/Host/debug/Ixvabex.Host.dll"

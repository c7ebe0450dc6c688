#!/usr/bin/env bash
# Starts the content server stand-in on this machine, then the game's start on an input script
# (player/example.txt by default; "-" reads standard input). Saved data goes to ./data.
set -e
cd "$(dirname "$0")"
PORT="${CONTENT_SERVER_PORT:-8765}"
dotnet build SliceGame.sln -v q -nologo >/dev/null
dotnet stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll "$PORT" &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
CONTENT_SERVER_URL="http://127.0.0.1:$PORT/" dotnet player/bin/Debug/net10.0/Player.dll "${1:-player/example.txt}" --data "${DATA_DIR:-data}"

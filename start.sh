#!/usr/bin/env bash
# Starts the game: the chat server (prosody), the game-server stand-in on a free port with its data
# under run/server, and the program against it with its saved data under run/player. Standard input
# goes to the program: a line is typed (then Enter), "key F12" opens the console, "tap NAME" taps a
# widget. The server stops when the program does.
# "start.sh PORT" starts a second player against the server that a first start.sh runs on PORT,
# with its own saved data under run/player-2.
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/prosody
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >&2
dotnet build Player/Player.csproj -v q -nologo >&2
if [ $# -gt 0 ]; then
  mkdir -p run/player-2
  UNITY_DATA=$PWD/run/player-2 exec dotnet Player/bin/Debug/net10.0/Player.dll --server "http://127.0.0.1:$1/"
fi
port=$((20000 + RANDOM % 20000))
while (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do
  port=$((20000 + RANDOM % 20000))
done
mkdir -p run/server run/player
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$port" --data run/server >run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
trap 'exit 130' TERM
for i in $(seq 1 100); do
  (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
  sleep 0.2
done
echo "Game server on port $port (a second player: bash start.sh $port)"
UNITY_DATA=$PWD/run/player dotnet Player/bin/Debug/net10.0/Player.dll --server "http://127.0.0.1:$port/"

#!/usr/bin/env bash
# The start: builds, starts the stand-in services on this machine (DNS through dnsmasq, and the game
# server unless --demo is given), then the program with the given arguments. Typed lines go to the
# program; a line starting with "server " goes to the game server's console (e.g. "server 123456").
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo Games.sln >/dev/null
stubs/dns.sh
mkdir -p run && cd run
rm -f host.in server.in && mkfifo host.in server.in
trap 'kill $(jobs -p) 2>/dev/null; rm -f host.in server.in' EXIT
if [[ " $* " != *" --demo "* ]]; then
  ../stubs/GameServer/bin/Debug/net10.0/GameServer 7001 < server.in &
fi
../host/bin/Debug/net10.0/GameHost "$@" < host.in &
host=$!
exec 3>server.in 4>host.in
while kill -0 $host 2>/dev/null && read -r line; do
  case "$line" in
    server\ *) echo "${line#server }" >&3 ;;
    *) echo "$line" >&4 ;;
  esac
done

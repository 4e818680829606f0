#!/usr/bin/env bash
# The start: builds, starts the stand-in services on this machine (DNS through dnsmasq, the update
# file server (nginx over run/updates), the Wi-Fi service, and the game server unless --demo is
# given), then the program with the given arguments. Typed lines go to the program; a line starting
# with "server " goes to the game server's console (e.g. "server 123456").
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo Games.sln >/dev/null
stubs/setup.sh
mkdir -p run && cd run
rm -f host.in server.in && mkfifo host.in server.in
mkdir -p updates/www
printf 'pid %s/updates/nginx.pid; error_log stderr crit; events {} http { access_log off; server { listen 127.0.0.1:8080; root %s/updates/www; } }' "$PWD" "$PWD" > updates/nginx.conf
nginx -p "$PWD/updates" -c "$PWD/updates/nginx.conf"
trap 'kill $(jobs -p) $(cat updates/nginx.pid) 2>/dev/null; rm -f host.in server.in' EXIT
../stubs/WiFi/bin/Debug/net10.0/WiFi ../stubs/WiFi/networks.json >/dev/null &
server=/dev/null
if [[ " $* " != *" --demo "* ]]; then
  ../stubs/GameServer/bin/Debug/net10.0/GameServer 7001 < server.in &
  server=server.in
fi
../host/bin/Debug/net10.0/GameHost "$@" < host.in &
host=$!
exec 3>"$server" 4>host.in
while kill -0 $host 2>/dev/null && read -r line; do
  case "$line" in
    server\ *) echo "${line#server }" >&3 ;;
    *) echo "$line" >&4 ;;
  esac
done

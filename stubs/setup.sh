#!/usr/bin/env bash
# What runs and tests need on this machine, from Debian's packages: nginx (the update file server)
# and dnsmasq, started on 127.0.0.1:53, answering the game server's name from /etc/hosts (the client
# asks the DNS server named by DnsServer in src/Settings/cfg.yaml).
set -euo pipefail
if ! command -v dnsmasq >/dev/null || ! command -v nginx >/dev/null; then
  apt-get update -qq && apt-get install -y -qq dnsmasq-base nginx >/dev/null
fi
grep -q "game.server.local" /etc/hosts || echo "127.0.0.1 game.server.local" >> /etc/hosts
pgrep -x dnsmasq >/dev/null || dnsmasq --listen-address=127.0.0.1 --bind-interfaces --port=53 --no-resolv

#!/usr/bin/env bash
# DNS for runs and tests: dnsmasq from Debian on 127.0.0.1:53 answers the game server's name from
# /etc/hosts (the client asks the DNS server named by DnsServer in src/Settings/cfg.yaml).
set -euo pipefail
command -v dnsmasq >/dev/null || { apt-get update -qq && apt-get install -y -qq dnsmasq-base >/dev/null; }
grep -q "game.server.local" /etc/hosts || echo "127.0.0.1 game.server.local" >> /etc/hosts
pgrep -x dnsmasq >/dev/null || dnsmasq --listen-address=127.0.0.1 --bind-interfaces --port=53 --no-resolv

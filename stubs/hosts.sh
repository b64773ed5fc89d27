#!/bin/sh
# Stand-in for the game's DNS: points every host name the client uses at loopback addresses in
# /etc/hosts (a marked block, replaced on each run), where stubs/Servers listens:
#   127.0.10.1 lobby :80   127.0.10.2 second lobby (redirect) :80   127.0.30.1 game server :80 + udp
#   127.0.20.1 http :80 / https :443 (bundle, ad banner, ping.txt, log upload)
# Usage: hosts.sh                 map the names (GAME_HOST=arena1 names the game server host)
#        hosts.sh --trust CERT    also make this machine trust the stand-in's certificate
#                                 (waits up to 60 s for the file; idempotent)
set -eu
GAME_HOST="${GAME_HOST:-arena1}"
BEGIN="# >>> arena stand-in hosts"
END="# <<< arena stand-in hosts"
tmp=$(mktemp)
sed "/^$BEGIN\$/,/^$END\$/d" /etc/hosts > "$tmp"
cat >> "$tmp" <<EOF
$BEGIN
127.0.10.1 web6.game-server.example
127.0.10.2 dev1.game-server.example
127.0.30.1 $GAME_HOST.game-hosts.example
127.0.20.1 dw.game-server.example cdn.example files.studio.example cdn2.studio.example cdn5.studio.example
127.0.20.1 cdn2.ping-host.example cdn5.ping-host.example log.example
$END
EOF
cat "$tmp" > /etc/hosts   # rewrite in place: /etc/hosts may be a mount point
rm -f "$tmp"
echo "hosts.sh: names mapped in /etc/hosts"

if [ "${1:-}" = "--trust" ]; then
  cert="${2:?hosts.sh --trust needs the certificate path}"
  i=0
  while [ ! -s "$cert" ] && [ $i -lt 60 ]; do sleep 1; i=$((i + 1)); done
  [ -s "$cert" ] || { echo "hosts.sh: $cert not found" >&2; exit 1; }
  dest=/usr/local/share/ca-certificates/arena-standin.crt
  if ! cmp -s "$cert" "$dest"; then
    mkdir -p /usr/local/share/ca-certificates
    cp "$cert" "$dest"
    update-ca-certificates >/dev/null 2>&1
    echo "hosts.sh: trusted $cert"
  else
    echo "hosts.sh: $cert already trusted"
  fi
fi

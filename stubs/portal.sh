#!/bin/bash
# Starts the stand-in for the portal's posts endpoint (stubs/portal) as https://game-portal.example
# on this machine: maps the name to 127.0.0.1, makes a self-signed certificate for it that the
# system and Mono trust, then serves on 127.0.0.1:443. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")/portal" && pwd)
grep -q " game-portal.example" /etc/hosts || echo "127.0.0.1 game-portal.example www.game-portal.example" >> /etc/hosts
cert=/usr/local/share/ca-certificates/game-portal.crt
key=/usr/local/share/game-portal.key
if [ ! -f "$cert" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=game-portal.example \
        -addext "subjectAltName=DNS:game-portal.example,DNS:www.game-portal.example" -keyout "$key" -out "$cert"
    update-ca-certificates
    cert-sync /etc/ssl/certs/ca-certificates.crt
fi
exec python3 "$here/portal.py" "$cert" "$key"

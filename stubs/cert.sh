#!/usr/bin/env bash
# Makes the self-signed certificate that the stand-in web service (MaestroServer) speaks TLS with
# for www.media-sync.example, once, and has Mono trust it for this user.
set -e
cd "$(dirname "$0")"
if [ ! -f cert/media-sync.pfx ]; then
    mkdir -p cert
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=www.media-sync.example" \
        -addext "subjectAltName=DNS:www.media-sync.example" -keyout cert/media-sync.key -out cert/media-sync.pem 2>/dev/null
    openssl pkcs12 -export -legacy -in cert/media-sync.pem -inkey cert/media-sync.key -out cert/media-sync.pfx -passout pass:maestro
fi
# cert-sync loses a new certificate whose subject hash names an older one's file, so that file goes first.
rm -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -noout -subject_hash -in cert/media-sync.pem).0"
cert-sync --user cert/media-sync.pem >/dev/null

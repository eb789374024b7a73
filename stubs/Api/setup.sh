#!/usr/bin/env bash
# Setup for the stand-in of the EvmeTro app's backend (not the real backend): run as root.
# Points every API host name of the app at 127.0.0.1 in /etc/hosts and makes a self-signed
# certificate for them under cert/. Does nothing when both are already there.
set -euo pipefail

DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
CERT_DIR="$DIR/cert"
NOMBRES=(api.example api.evmetro.example apievmetro.example api.inscripciones.example
    api.entregas.example api.transportes.example api.portal.example upload-api.example uploads.example)

for nombre in "${NOMBRES[@]}"
do
    if ! grep -Eq "^127\.0\.0\.1[[:space:]]+(.*[[:space:]])?${nombre//./\\.}([[:space:]]|$)" /etc/hosts
    then
        echo "127.0.0.1 $nombre" >> /etc/hosts
        echo "hosts: 127.0.0.1 $nombre"
    fi
done

if [ ! -s "$CERT_DIR/servidor.pem" ] || [ ! -s "$CERT_DIR/servidor.key" ]
then
    mkdir -p "$CERT_DIR"
    SAN="IP:127.0.0.1"
    for nombre in "${NOMBRES[@]}"
    do
        SAN="$SAN,DNS:$nombre"
    done
    CONF="$(mktemp)"
    trap 'rm -f "$CONF"' EXIT
    cat > "$CONF" <<CONF
[req]
distinguished_name = dn
x509_extensions = ext
prompt = no
[dn]
CN = EvmeTro API stand-in
[ext]
basicConstraints = critical,CA:TRUE
keyUsage = critical,digitalSignature,keyEncipherment,keyCertSign
extendedKeyUsage = serverAuth
subjectKeyIdentifier = hash
subjectAltName = $SAN
CONF
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -config "$CONF" \
        -keyout "$CERT_DIR/servidor.key" -out "$CERT_DIR/servidor.pem" 2>/dev/null
    chmod 644 "$CERT_DIR/servidor.pem"
    chmod 600 "$CERT_DIR/servidor.key"
    echo "certificado: $CERT_DIR/servidor.pem"
fi

#!/bin/sh
# Makes the self-signed certificate (cert.pem, key.pem) for localhost used by server.js, once: a new
# certificate with the same name would have to go through `cert-sync --user` twice to replace the old one.
cd "$(dirname "$0")" && [ -f cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
	-addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout key.pem -out cert.pem

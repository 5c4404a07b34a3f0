#!/bin/sh
# Makes the self-signed certificate (cert.pem, key.pem) for localhost used by server.js.
cd "$(dirname "$0")" && openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
	-addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout key.pem -out cert.pem

#!/usr/bin/env bash
# Starts the stubs (HTTP 127.0.0.1:5100, HTTPS 127.0.0.1:5101, cache TCP 127.0.0.1:11311), waits until they answer,
# then runs the host on http://127.0.0.1:5000; stops the stubs when the host exits.
set -euo pipefail
cd "$(dirname "$0")"
# the OpenID Connect stand-in serves HTTPS with the ASP.NET Core development certificate: trust it
dotnet dev-certs https --trust >/dev/null 2>&1 || true
export SSL_CERT_DIR="$HOME/.aspnet/dev-certs/trust:${SSL_CERT_DIR:-/etc/ssl/certs}"
# the pass phrase that Titan (Velletec.Security.Cryptography) decrypts the meta service's client secrets with
export VELLETEC_TITAN_KEY="${VELLETEC_TITAN_KEY:-backend-dev-titan-key}"
dotnet build BackEnd.slnx -v q -nologo
dotnet run --no-build --project stubs/Stubs.csproj &
stubs=$!
trap 'kill $stubs 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do
  curl -sf http://127.0.0.1:5100/ >/dev/null && break
  sleep 1
done
curl -sf http://127.0.0.1:5100/ >/dev/null || { echo "stubs did not start" >&2; exit 1; }
dotnet run --no-build --project host/BackEnd.Host.csproj

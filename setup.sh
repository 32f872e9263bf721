#!/usr/bin/env bash
# Installs what builds, tests and runs need on a fresh Debian machine. Run once as root; safe to
# run again.
set -e
packages="mono-complete xvfb xauth socat gcc"
missing=""
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

# Native stand-ins (stubs/native): the pty modem-line shim.
# Also libwininet.so, the wininet.dll stand-in that 001 copies beside its assembly.
bash "$(dirname "$0")/stubs/native/build.sh"

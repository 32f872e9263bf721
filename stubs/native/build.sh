#!/usr/bin/env bash
# Builds the native stand-ins in this folder (see each .c file's top).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
gcc -shared -fPIC -O2 -o libwininet.so wininet.c

#!/usr/bin/env bash
# Installs what builds, tests and runs need on a fresh Debian machine. Run once as root; safe to
# run again.
set -e
packages="mono-complete xvfb xauth socat gcc mariadb-server"
missing=""
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

# Native stand-ins (stubs/native): the pty modem-line shim.
# Also libwininet.so, the wininet.dll stand-in that ApplicationServicesClientHelper copies beside its assembly.
bash "$(dirname "$0")/stubs/native/build.sh"

# MariaDB: started when it is not running; the user the tests and the shipped configs use.
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE USER IF NOT EXISTS 'apptracker'@'localhost' IDENTIFIED BY 'apptracker';
GRANT ALL PRIVILEGES ON \`apptracker%\`.* TO 'apptracker'@'localhost';
CREATE DATABASE IF NOT EXISTS apptracker;"

# Mono's registry (~/.mono/registry): the Winlogon key Windows always has, which the utilities'
# Options page opens.
csharp -e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon").Close();'

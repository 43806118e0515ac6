#!/usr/bin/env bash
# Readies this machine for the program and its tests: installs and starts what they need and builds the program.
set -e
cd "$(dirname "$0")"
if ! command -v mariadb > /dev/null || ! command -v socat > /dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server socat
fi
service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS hardware; CREATE USER IF NOT EXISTS 'hardware'@'localhost' IDENTIFIED BY 'hardware'; GRANT ALL ON hardware.* TO 'hardware'@'localhost';"
mariadb hardware < src/schema.sql
dotnet build src
gcc -shared -fPIC -o src/bin/Debug/net10.0/libwinscard.so stubs/winscard.c
cp stubs/monitor.sh src/bin/Debug/net10.0/

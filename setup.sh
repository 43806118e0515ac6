#!/usr/bin/env bash
# Readies this machine for the program and its tests: installs and starts what they need and builds the program.
set -e
cd "$(dirname "$0")"
dotnet build src

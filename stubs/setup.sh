#!/bin/bash
# Lays out a setup folder as the complete installer ships it, with the stand-ins for the installer
# engine, the Visual C++ package and kernel32, then starts Launcher.exe /setup from it.
# Usage: bash stubs/setup.sh [folder]; SETUP_AS=<user> starts setup as that user.
set -euo pipefail
cd "$(dirname "$0")/.."
folder=$(realpath -m "${1:-/tmp/sakura-setup}")
dotnet build src/Launcher.csproj -o "$folder"
dotnet build stubs/InstallEngine -o "$folder"
cp stubs/VC_redist.x64.exe "$folder/"
gcc -shared -fPIC -O2 -o "$folder/libkernel32.so" stubs/kernel32.c
chmod -R a+rwX "$folder"
run=(env LD_PRELOAD="$folder/libkernel32.so")
if [ -n "${SETUP_AS:-}" ]; then run=(runuser -u "$SETUP_AS" -- "${run[@]}"); fi
if [ -z "${DISPLAY:-}" ]; then run+=(xvfb-run -a); fi
exec "${run[@]}" mono "$folder/Launcher.exe" /setup

#!/bin/sh
# Starts the launcher on this machine with the stand-ins of stubs/: builds it, prepares the working folder
# (default run/) where it finds the game through Steam/steamapps/libraryfolders.vdf, a library that holds
# the stand-in game, starts the R2 stand-in on 127.0.0.1:8765 and puts the powershell stand-in on PATH.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
work=$(mkdir -p "${1:-$stubs/../run}" && cd "${1:-$stubs/../run}" && pwd)
game="$work/library/steamapps/common/Emberfall"

dotnet build "$stubs/../src/rust/SolraVan" -c Release -o "$work/bin" -v quiet -nologo
mkdir -p "$work/Steam/steamapps" "$game"
printf '"libraryfolders"\n{\n\t"0"\n\t{\n\t\t"path"\t\t"%s"\n\t}\n}\n' "$work/library" > "$work/Steam/steamapps/libraryfolders.vdf"
cp "$stubs/game.sh" "$game/Emberfall.exe"

export PATH="$stubs:$PATH:$HOME/.dotnet/tools"
command -v pwsh > /dev/null || dotnet tool install --global PowerShell --version 7.6.10

python3 "$stubs/r2_stub.py" --port 8765 --root "$stubs/r2" &
server=$!
trap 'kill $server' EXIT INT TERM
cd "$work"
mono "$work/bin/SolraVan.exe"

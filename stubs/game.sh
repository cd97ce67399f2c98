#!/bin/sh
# Stand-in for the game's exe: records the folder it was started in and its arguments, then ends.
printf '%s\n%s\n' "$PWD" "$*" > "$(dirname "$0")/launched.txt"

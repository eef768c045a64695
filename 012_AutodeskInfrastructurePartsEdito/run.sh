#!/bin/sh
# Starts AdiCtPythonConsole.exe (beside this script) under Mono. The program loads "python313.dll";
# a link of that name to the installed libpython3 is made in a fresh temp folder put on LD_LIBRARY_PATH.
dir=$(cd "$(dirname "$0")" && pwd)
lib=$(ls /usr/lib/*-linux-gnu/libpython3.*.so.1.0 /usr/lib/libpython3.*.so.1.0 2>/dev/null | head -n 1)
link=$(mktemp -d)
ln -s "$lib" "$link/python313.dll"
LD_LIBRARY_PATH="$link${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" mono "$dir/AdiCtPythonConsole.exe" "$@"
rc=$?
rm -rf "$link"
exit $rc

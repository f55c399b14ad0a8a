#!/usr/bin/env bash
# Starts the Collector on this machine: builds it, and when no X display is set, starts an Xvfb display with a
# window manager and a system tray unless that display is running already (the program starts in the tray:
# right-click its icon, then 設定), then runs it under Mono, from this folder (where a COM<n> link of the device
# stand-in is found).
set -e
cd "$(dirname "$0")"
dotnet build Collector/Collector.csproj -nologo -v q
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:${COLLECTOR_DISPLAY:-1}
  # A display already running (Xvfb keeps its lock file) keeps its window manager and tray.
  if [ ! -e "/tmp/.X${DISPLAY#:}-lock" ]; then
    Xvfb "$DISPLAY" -screen 0 1280x900x24 >/dev/null 2>&1 &
    sleep 1
    openbox >/dev/null 2>&1 &
    trayer --edge bottom --align right --widthtype pixel --width 120 --height 24 >/dev/null 2>&1 &
  fi
fi
export MONO_IOMAP=all
export ALSA_CONFIG_PATH="$PWD/stubs/alsa/asound.conf"
export LD_PRELOAD="$PWD/stubs/native/bin/libptyserial.so"
exec mono Collector/bin/Debug/net48/Collector.exe

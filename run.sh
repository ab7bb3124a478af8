#!/usr/bin/env bash
# ./run.sh test               install what is missing, build everything, run the tests under Mono and Xvfb
# ./run.sh <program> [args]   build and start one program (see README)
set -u
here=$PWD
cd "$(dirname "$0")"
root=$PWD
export TZ=Asia/Tokyo MONO_IOMAP=all TEMP="${TEMP:-/tmp/lap-temp}" DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
mkdir -p "$TEMP"
# the pty shim that lets Mono's SerialPort open the logger stand-in (stubs/logger)
[ -f stubs/logger/bin/ptyioctl.so ] || ! command -v gcc >/dev/null || { mkdir -p stubs/logger/bin && gcc -shared -fPIC -o stubs/logger/bin/ptyioctl.so stubs/logger/ptyioctl.c -ldl; }
[ -f stubs/logger/bin/ptyioctl.so ] && export LD_PRELOAD="$PWD/stubs/logger/bin/ptyioctl.so"

need=""
command -v mono >/dev/null || need="$need mono-devel"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v xdotool >/dev/null || need="$need xdotool"
if [ -n "$need" ]; then
  SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO apt-get update -q && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q $need || exit 1
fi

# Starts a command on the current display, or on a new Xvfb display when there is none.
onDisplay() { if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a -s "-screen 0 1280x1024x24" "$@"; fi; }

case "${1:-test}" in
  test)
    dotnet build Parts.sln -v q -nologo || { echo "0 passed, 0 failed (build failed)"; exit 1; }
    log=$(mktemp)
    onDisplay dotnet test tests/Tests.csproj --no-build 2>&1 | tee "$log"
    rc=${PIPESTATUS[0]}
    line=$(grep -E "(Passed|Failed)!" "$log" | tail -1)
    passed=$(echo "$line" | sed -nE 's/.*Passed: *([0-9]+).*/\1/p'); failed=$(echo "$line" | sed -nE 's/.*Failed: *([0-9]+),.*/\1/p')
    echo "${passed:-0} passed, ${failed:-0} failed"
    [ "$rc" = 0 ] && [ -n "$line" ] ;;
  *)
    # program name -> the project that builds it
    case "$1" in
      RenvaTecExample) proj=examples/RenvaTecExample/RenvaTecExample.csproj ;;
      JpMivaliaExample) proj=examples/JpMivaliaExample/JpMivaliaExample.csproj ;;
      logger) proj=stubs/logger/Logger.csproj ;;
      ShareLog) proj=stubs/sharelog/ShareLog.csproj ;;
      LAP_ZallaLix) proj=001_TellaVia/LAP_ZallaLix.csproj ;;
      SelvaNex) proj=004_SelvaNex/SelvaNex.csproj ;;
      LAP_Correct) proj=003_LAPCorrect/LAP_Correct.csproj ;;
      FensaTo.net) proj=006_FensaTonet/FensaTo.net.csproj ;;
      *) echo "unknown program: $1" >&2; exit 2 ;;
    esac
    name=$1; shift
    dotnet build "$proj" -v q -nologo || exit 1
    exe="$root/$(dirname "$proj")/bin/Debug/$name.exe"
    cd "$here"
    [ "$name" = logger ] && exec mono "$exe" "$@"
    onDisplay mono "$exe" "$@" ;;
esac

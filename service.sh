#!/usr/bin/env bash
# Builds and lays out the service, then starts or stops it under mono-service.
#   ./service.sh start                      build, copy the stand-in plug-in and extension, start
#   ./service.sh stop                       SIGTERM: runs OnStop, the process ends
#   ./service.sh descriptor NAME STORE_ID   put an extension descriptor into data/descriptor.ldb (service stopped)
set -e
cd "$(dirname "$0")"
EXE_DIR=$PWD/VelsaRoService/bin/Debug/net48
LOCK=$EXE_DIR/velsaro.lock
case "$1" in
  start)
    dotnet build VelsaRoService.sln -nologo -v q
    mkdir -p "$EXE_DIR/data" "$EXE_DIR/plugins"
    cp stubs/DevicePlugin/bin/Debug/net48/VelsaRo.Plugin.FileDevice.dll "$EXE_DIR/plugins/"
    cp stubs/Extension/bin/Debug/net48/VelsaRo.Extension.Sample.dll "$EXE_DIR/"
    rm -f "$LOCK"
    cd "$EXE_DIR" && mono-service -l:"$LOCK" -d:"$EXE_DIR" "$EXE_DIR/VelsaRoService.exe"
    ;;
  stop)
    pid=$(cat "$LOCK")
    kill -TERM "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 0.5; done
    ;;
  descriptor)
    dotnet build stubs/DescriptorTool/DescriptorTool.csproj -nologo -v q
    mono stubs/DescriptorTool/bin/Debug/net48/DescriptorTool.exe "$EXE_DIR/data" "$2" "$3"
    ;;
  *)
    echo "usage: $0 start|stop|descriptor NAME STORE_ID" >&2; exit 2
    ;;
esac

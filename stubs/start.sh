#!/usr/bin/env bash
# 启动安装程序：Mono 的注册表代替 Windows 注册表，python3 的 http.server 代替更新服务器，
# stubs/msiexec.exe 代替 Windows Installer。
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../src" -v q -nologo
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$HOME/.installvs/registry}"
if [ ! -d "$MONO_REGISTRY_PATH" ]; then
  mkdir -p "$MONO_REGISTRY_PATH"
  cp -r "$here/registry/." "$MONO_REGISTRY_PATH"
fi
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$here/server" >/dev/null 2>&1 &
trap "kill $!" EXIT
export PATH="$here:$PATH" MONO_IOMAP=all
cd "$here/../src/bin/Debug/net48"
if [ -n "${DISPLAY:-}" ]; then mono InstallVs.exe; else xvfb-run -a mono InstallVs.exe; fi

#!/usr/bin/env bash
# Starts the Studio under Mono, with the example plug-in beside it and the SQL Server stand-in
# (stubs/SqlServerStub) on 127.0.0.1,14330 with the login sa / Secret1.
set -u
cd "$(dirname "$0")"
dotnet build ZalbemexDbTools.sln -nologo -v q >/dev/null && dotnet build stubs/SqlServerStub -nologo -v q >/dev/null || exit 1
bin=Zalbemex.DbTools.Studio/bin/Debug/net48
cp examples/ExamplePlugin/bin/Debug/net48/Zalbemex.DbTools.ExamplePlugin.dll "$bin/"
dotnet stubs/SqlServerStub/bin/Debug/net10.0/SqlServerStub.dll --port 14330 --data "${SQLSTUB_DATA:-$HOME/.local/share/SqlServerStub}" \
  --database Sales --database Inventory --login sa:Secret1:sysadmin &
stub=$!
trap 'kill $stub' EXIT
cd "$bin" && MONO_IOMAP=all mono Zalbemex.DbTools.Studio.exe

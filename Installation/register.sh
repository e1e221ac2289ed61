#!/bin/sh
# Registers this folder as the Welbeza installation: HKLM\SOFTWARE\WELBEZA "Installed Path", which
# ALCommon.GetInstallationDir() reads. Mono keeps the registry in files (/etc/mono/registry, or MONO_REGISTRY_PATH).
dir=$(cd "$(dirname "$0")" && pwd)/
csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(\"SOFTWARE\\\\WELBEZA\").SetValue(\"Installed Path\", \"$dir\");"

#!/bin/sh
# Registers this folder as the Welbeza installation: HKLM\SOFTWARE\WELBEZA "Installed Path", which
# ALCommon.GetInstallationDir() reads. Mono keeps the registry in files (/etc/mono/registry, or MONO_REGISTRY_PATH).
dir=$(cd "$(dirname "$0")" && pwd)/
csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(\"SOFTWARE\\\\WELBEZA\").SetValue(\"Installed Path\", \"$dir\");"
# The cataloguer runs on this machine (CatalogerInstalled 1: 014 and 004's MTOMFileTransfer move jobs on this file
# system) as the primary cataloguer taking the catalog jobs of its own address (CatalogerMachineIP, a setting for this
# machine; 011 also builds its mount point's share name \\<address>\<folder> from it).
csharp -e "var objKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(\"SOFTWARE\\\\WELBEZA\"); objKey.SetValue(\"CatalogerInstalled\", \"1\"); objKey.SetValue(\"CatalogerMachineIP\", \"127.0.0.1\");"
# This machine runs the web services (WebServicesInstalled 1: 004's SASMOMDirectory protects the tenants' mount points,
# MediaRequestRouter searches through <Installed Path>ALServices\bin\ObjectManagerInterface.dll), at Welbeza.xml's
# WebServicesAddress, which 004's MTOMFileTransfer reads from the registry value of the same name.
addr=$(sed -n 's/.*name="WebServicesAddress" value="\([^"]*\)".*/\1/p' "${dir}Configuration/XML/Welbeza.xml")
csharp -e "var objKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(\"SOFTWARE\\\\WELBEZA\"); objKey.SetValue(\"WebServicesInstalled\", \"1\"); objKey.SetValue(\"WebServicesAddress\", \"$addr\");"

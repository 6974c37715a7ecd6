#!/bin/sh
# Does the installer's part for the context menu: writes the registry value (Mono's registry) through
# which DesktopAppController finds EOPGPWin.exe. Usage: register.sh [folder of EOPGPWin.exe, default bin/]
root=$(cd "$(dirname "$0")/../.." && pwd)
key=$(sed -n 's/.*registryPath = "\(.*\)";/\1/p' "$root/004_BRAVAVOContextMenu/src/DesktopAppController.cs")
csharp -e "Microsoft.Win32.Registry.SetValue(\"HKEY_LOCAL_MACHINE\\\\$key\", \"Path\", \"${1:-$root/bin}\");"

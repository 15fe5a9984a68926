#!/bin/sh
# Stands in for the installed tray app: puts a launcher where the config tool starts it,
# C:\Program Files (x86)\Technica Engineering\USB to BR Converter\USB_to_BR_system_tray_app.exe,
# which Mono's Process.Start maps to the path below. The launcher runs the built tray app (or the exe given).
exe="$(realpath "${1:-$(dirname "$0")/../USB_to_BR_system_tray_app/bin/Debug/net48/USB_to_BR_system_tray_app.exe}")"
dir="/Program Files (x86)/Technica Engineering/USB to BR Converter"
mkdir -p "$dir"
printf '#!/bin/sh\nexec mono "%s" "$@"\n' "$exe" > "$dir/USB_to_BR_system_tray_app.exe"
chmod +x "$dir/USB_to_BR_system_tray_app.exe"

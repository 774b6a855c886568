#!/usr/bin/env bash
# Stand-in for the program's macOS installer package: installs the resource folder shipped with the program
# (026_GuiMac/Resources/IntoWords) where ResourceManagerMac looks for it, /Library/Application Support/IntoWords,
# and makes the user's resource folder, ~/Library/Application Support/IntoWords/resources, and ~/Documents, which every
# macOS home has (the program writes its log there).
# The service settings point at the stand-in server on 127.0.0.1, port 5080 unless another is given.
# It also puts the stand-in for the offline OCR helper (stubs/ocr-helper) where 002's IronOcrMacOfflineService runs
# it, and the stand-in for macOS's open command (stubs/macOS/open), with which 030 starts a package's installer.
# Usage: stubs/macOS/install-resources.sh [port]   (writing /Library needs root)
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
port="${1:-5080}"
target="/Library/Application Support/IntoWords"

mkdir -p "$target" "$HOME/Library/Application Support/IntoWords/resources" "$HOME/Documents"
cp -R "$root/026_GuiMac/Resources/IntoWords/." "$target/"
if [ "$port" != "5080" ]; then
  sed -i "s#http://127.0.0.1:5080/#http://127.0.0.1:$port/#g" "$target/resources/settings/services.json"
fi
mkdir -p /Users/Shared/TorriVex/OCR
install -m 755 "$root/stubs/ocr-helper/IronOcrNetCore3" /Users/Shared/TorriVex/OCR/IronOcrNetCore3
install -m 755 "$root/stubs/macOS/open" /usr/local/bin/open
echo "Resources installed in $target (services on 127.0.0.1:$port)"

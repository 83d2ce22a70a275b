#!/usr/bin/env bash
# Starts the app on this machine: the stand-in for the app's online server (stubs/WatermarkServer,
# http://127.0.0.1:5200) and the stand-in for the phone's web view (stubs/WebViewHost,
# http://127.0.0.1:5100). Builds once, prints the address to open; Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build -nologo -v q stubs/WatermarkServer/WatermarkServer.csproj
dotnet build -nologo -v q stubs/WebViewHost/WebViewHost.csproj

pids=()
stop() {
    trap - INT TERM EXIT
    for p in "${pids[@]}"; do kill -- "-$p" 2>/dev/null || true; done
    wait 2>/dev/null || true
}
trap stop INT TERM EXIT

setsid dotnet run --no-build --project stubs/WatermarkServer --urls http://127.0.0.1:5200 &
pids+=($!)
setsid dotnet run --no-build --project stubs/WebViewHost --urls http://127.0.0.1:5100 &
pids+=($!)

for _ in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:5100/ && break
    sleep 1
done
echo
echo "Open http://127.0.0.1:5100 in a browser (components example: http://127.0.0.1:5100/example). Ctrl-C stops both."
wait

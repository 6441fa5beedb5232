#!/bin/bash
# Builds everything and runs the tests under Xvfb, with local Azurite (blob) and s3rver servers on
# 127.0.0.1 for the Azure and S3 jobs; the servers come from npm into a folder outside the tree.
set -euo pipefail
cd "$(dirname "$0")/.."
servers="${TMPDIR:-/tmp}/alretor-test-servers"
mkdir -p "$servers/s3data"
[ -x "$servers/node_modules/.bin/s3rver" ] || npm install --prefix "$servers" --no-audit --no-fund azurite@3.35.0 s3rver@3.7.1
"$servers/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent &
azurite=$!
"$servers/node_modules/.bin/s3rver" --address 127.0.0.1 --port 4568 --directory "$servers/s3data" --configure-bucket alretor --silent &
s3rver=$!
trap 'kill $azurite $s3rver' EXIT
dotnet build AlreTor.slnx
sleep 2
AWS_ENDPOINT_URL_S3=http://127.0.0.1:4568 xvfb-run -a mono tests/AlreTor.Tests/bin/Debug/net48/AlreTor.Tests.exe

#!/bin/bash
# Builds everything and runs the tests under Xvfb, with local Azurite (blob) and s3rver servers on
# 127.0.0.1 for the Azure and S3 jobs, from npm into a folder outside the tree, and a local OpenSSH
# server for the SSH libraries' example.
set -euo pipefail
cd "$(dirname "$0")/.."
servers="${TMPDIR:-/tmp}/alretor-test-servers"
mkdir -p "$servers/s3data"
[ -x "$servers/node_modules/.bin/s3rver" ] || npm install --prefix "$servers" --no-audit --no-fund azurite@3.35.0 s3rver@3.7.1
"$servers/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent &
azurite=$!
"$servers/node_modules/.bin/s3rver" --address 127.0.0.1 --port 4568 --directory "$servers/s3data" --configure-bucket alretor --silent &
s3rver=$!
# A local OpenSSH server for the SSH example: its own config and a fresh host key in a folder of
# its own, on a free port of 127.0.0.1, and a local test user whose password is set here.
sshdir=$(mktemp -d)
ssh-keygen -q -t ecdsa -N '' -f "$sshdir/host_ecdsa"
id -u alretorssh >/dev/null 2>&1 || useradd -m -s /bin/sh alretorssh
echo 'alretorssh:Ssh-Test-1' | chpasswd
mkdir -p /run/sshd
printf 'ListenAddress 127.0.0.1\nHostKey %s\nPidFile %s\nPasswordAuthentication yes\nKbdInteractiveAuthentication no\nUsePAM no\n' \
  "$sshdir/host_ecdsa" "$sshdir/sshd.pid" > "$sshdir/sshd_config"
export ALRETOR_SSHD_CONFIG="$sshdir/sshd_config" ALRETOR_SSH_USER=alretorssh ALRETOR_SSH_PASSWORD=Ssh-Test-1
export ALRETOR_SSH_PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export ALRETOR_SSH_FINGERPRINT=$(ssh-keygen -l -f "$sshdir/host_ecdsa.pub" | cut -d' ' -f2)
/usr/sbin/sshd -D -e -f "$sshdir/sshd_config" -o Port=$ALRETOR_SSH_PORT 2>"$sshdir/sshd.log" &
sshd=$!
trap 'kill $azurite $s3rver $sshd' EXIT
dotnet build AlreTor.slnx
sleep 2
AWS_ENDPOINT_URL_S3=http://127.0.0.1:4568 xvfb-run -a mono tests/AlreTor.Tests/bin/Debug/net48/AlreTor.Tests.exe

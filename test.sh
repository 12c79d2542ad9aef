#!/usr/bin/env bash
# Installs what is missing (apt-get, as root), builds DalviLio with its tests and runs the tests
# under mono.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-devel libgdiplus openssh-server; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build tests/DalviLio.Tests -c Release

# The SFTP server for the tests: OpenSSH's sshd on 127.0.0.1, with internal-sftp chrooted to a
# folder of its own, in which the test user may write to /upload.
export DALVILIO_SFTP_HOST=127.0.0.1 DALVILIO_SFTP_PORT=2222 DALVILIO_SFTP_USER=dalviliotest DALVILIO_SFTP_PASSWORD=dalviliotest-pw
sftp_root=/srv/dalvilio-sftp
sftp_config=/srv/dalvilio-sshd
id "$DALVILIO_SFTP_USER" >/dev/null 2>&1 || useradd --no-create-home --shell /usr/sbin/nologin "$DALVILIO_SFTP_USER"
echo "$DALVILIO_SFTP_USER:$DALVILIO_SFTP_PASSWORD" | chpasswd
[ -f "$sftp_config/sshd.pid" ] && kill "$(cat "$sftp_config/sshd.pid")" 2>/dev/null || true
rm -rf "$sftp_root"
mkdir -p "$sftp_root/upload" "$sftp_config" /run/sshd
chown "$DALVILIO_SFTP_USER" "$sftp_root/upload"
[ -f "$sftp_config/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$sftp_config/host_key"
cat > "$sftp_config/sshd_config" <<CONFIG
ListenAddress $DALVILIO_SFTP_HOST
Port $DALVILIO_SFTP_PORT
HostKey $sftp_config/host_key
PidFile $sftp_config/sshd.pid
UsePAM no
PasswordAuthentication yes
AllowUsers $DALVILIO_SFTP_USER
Subsystem sftp internal-sftp
ChrootDirectory $sftp_root
ForceCommand internal-sftp
CONFIG
/usr/sbin/sshd -f "$sftp_config/sshd_config"
trap 'kill "$(cat "$sftp_config/sshd.pid")"' EXIT

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/DalviLio.Tests/bin/Release/net48/DalviLio.Tests.dll -noshadow -parallel none | tee /tmp/dalvilio-tests.log
status=${PIPESTATUS[0]}
set -e
# The summary in the plain form: N passed, N failed.
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/dalvilio-tests.log | tail -n 1 \
    | awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }'
exit "$status"

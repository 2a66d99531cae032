#!/usr/bin/env bash
# Stand-in for the backup VPS (the SFTP host of Setări → VPS): Debian's OpenSSH server on a local
# port with its own sshd_config and host key, one test user with a password, and the internal sftp
# subsystem chrooted to a folder that holds a writable "backups" directory, so the default remote
# path /backups/saga works. Point the settings at it: host localhost, port $RENRENOR_SFTP_PORT,
# user $RENRENOR_SFTP_USER, password $RENRENOR_SFTP_PASSWORD (defaults below). Needs root.
# Starting it again while it runs does nothing.
set -euo pipefail
PORT="${RENRENOR_SFTP_PORT:-2222}"
SFTP_USER="${RENRENOR_SFTP_USER:-renrenor}"
SFTP_PASSWORD="${RENRENOR_SFTP_PASSWORD:-renrenor-sftp}"
STATE=/var/lib/renrenor-sftp
ROOT="$STATE/root"

if [ -f "$STATE/sshd.pid" ] && kill -0 "$(cat "$STATE/sshd.pid")" 2>/dev/null; then exit 0; fi
if [ ! -x /usr/sbin/sshd ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y -qq openssh-server >/dev/null || { apt-get update -qq && apt-get install -y -qq openssh-server >/dev/null; }
fi

id "$SFTP_USER" >/dev/null 2>&1 || useradd -M -d / -s /usr/sbin/nologin "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
# The chroot and its parents must be root-owned and not writable by others.
mkdir -p "$ROOT/backups" /run/sshd
chmod 755 "$STATE" "$ROOT"
chown "$SFTP_USER" "$ROOT/backups"
[ -f "$STATE/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$STATE/host_key"

cat > "$STATE/sshd_config" <<EOF
Port $PORT
ListenAddress localhost
HostKey $STATE/host_key
PidFile $STATE/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers $SFTP_USER
Subsystem sftp internal-sftp
ChrootDirectory $ROOT
ForceCommand internal-sftp
AllowTcpForwarding no
X11Forwarding no
EOF

/usr/sbin/sshd -f "$STATE/sshd_config"
for _ in $(seq 1 50); do
  (exec 3<>"/dev/tcp/localhost/$PORT") 2>/dev/null && exit 0
  sleep 0.2
done
echo "sftp stand-in did not start on port $PORT" >&2
exit 1

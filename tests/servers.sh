#!/usr/bin/env bash
# Installs and starts the FTP and SFTP servers that the tests talk to, on 127.0.0.1 only.
# Safe to run again: the servers of an earlier run are stopped first.
set -e
STATE=${CDT_STATE_DIR:-/tmp/callatia-datatransfer-test}
FTP_PORT=${CDT_FTP_PORT:-2121}; FTP_USER=${CDT_FTP_USER:-cdtftp}; FTP_PASSWORD=${CDT_FTP_PASSWORD:-cdtftp-pass}
SFTP_PORT=${CDT_SFTP_PORT:-2222}; SFTP_USER=${CDT_SFTP_USER:-cdtuser}; SFTP_PASSWORD=${CDT_SFTP_PASSWORD:-cdtuser-pass}

if [ ! -x /usr/sbin/sshd ] || ! dpkg -s python3-pyftpdlib >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y python3-pyftpdlib openssh-server
fi
mkdir -p "$STATE/ftp" /run/sshd
ssh-keygen -A >/dev/null

# FTP
[ -f "$STATE/ftp.pid" ] && kill "$(cat "$STATE/ftp.pid")" 2>/dev/null || true
nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_PORT" -w -d "$STATE/ftp" -u "$FTP_USER" -P "$FTP_PASSWORD" >"$STATE/ftp.log" 2>&1 &
echo $! >"$STATE/ftp.pid"

# SFTP: a local user with a password and an ed25519 key
id "$SFTP_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
HOME_DIR=$(getent passwd "$SFTP_USER" | cut -d: -f6)
[ -f "$STATE/id_ed25519" ] || ssh-keygen -q -t ed25519 -N "" -f "$STATE/id_ed25519"
install -d -m 700 -o "$SFTP_USER" "$HOME_DIR/.ssh"
install -m 600 -o "$SFTP_USER" "$STATE/id_ed25519.pub" "$HOME_DIR/.ssh/authorized_keys"
cat >"$STATE/sshd_config" <<CONF
Port $SFTP_PORT
ListenAddress 127.0.0.1
HostKey /etc/ssh/ssh_host_ed25519_key
HostKey /etc/ssh/ssh_host_rsa_key
HostKey /etc/ssh/ssh_host_ecdsa_key
PasswordAuthentication yes
PubkeyAuthentication yes
UsePAM no
Subsystem sftp internal-sftp
PidFile $STATE/sshd.pid
CONF
[ -f "$STATE/sshd.pid" ] && kill "$(cat "$STATE/sshd.pid")" 2>/dev/null || true
sleep 1
/usr/sbin/sshd -f "$STATE/sshd_config"

for port in "$FTP_PORT" "$SFTP_PORT"; do
    for i in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done

#!/bin/sh
# Starts an FTP server on 127.0.0.1:21 for the DAM FTP jobs (012 CheckoutProcessor, DAMFTP): Debian's vsftpd
# (apt-get install -y vsftpd) with the configuration Installation/vsftpd-welbeza.conf. Safe to run again: a server
# already listening there is left alone, and the user below is made once.
#   - Local test account (placeholder credentials, as a DAM FTP job's CONFIGURATION names them):
#     user welbezaftp, password FTP_USER_PASSWORD_PLACEHOLDER; no shell login (PAM service welbeza-ftp checks only
#     the password). Its FTP root is /var/lib/welbeza/FTP, where uploads land.
#   - Only 127.0.0.1 is served, passive data ports 30000-30100.
dir=$(cd "$(dirname "$0")" && pwd)
id welbezaftp >/dev/null 2>&1 ||
  useradd --system --home-dir /var/lib/welbeza/FTP --create-home --shell /usr/sbin/nologin welbezaftp || exit 1
echo 'welbezaftp:FTP_USER_PASSWORD_PLACEHOLDER' | chpasswd || exit 1
mkdir -p /var/lib/welbeza/FTP /var/run/vsftpd/empty
chown welbezaftp /var/lib/welbeza/FTP
[ -f /etc/pam.d/welbeza-ftp ] || printf 'auth\trequired\tpam_unix.so\naccount\trequired\tpam_unix.so\nsession\trequired\tpam_unix.so\n' > /etc/pam.d/welbeza-ftp
ss -ltn | grep -q '127.0.0.1:21 ' || /usr/sbin/vsftpd "$dir/vsftpd-welbeza.conf" || exit 1
# vsftpd forks into the background; wait until it listens.
i=0
until ss -ltn | grep -q '127.0.0.1:21 '; do
  i=$((i + 1))
  [ $i -ge 30 ] && { echo "vsftpd did not start" >&2; exit 1; }
  sleep 1
done

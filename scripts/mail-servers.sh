#!/usr/bin/env bash
# Local mail servers for a run (as root, Debian): postfix takes SMTP on 127.0.0.1:25 and delivers to the user's
# ~/Maildir, dovecot serves that over IMAP on 127.0.0.1:143; no TLS, plain login. Usage: mail-servers.sh [user] [password]
set -euo pipefail
user=${1:-syvetor} pass=${2:-syvetor}
command -v dovecot >/dev/null || { apt-get update -q; DEBIAN_FRONTEND=noninteractive apt-get install -y -q postfix dovecot-imapd; }
id "$user" >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin "$user"
echo "$user:$pass" | chpasswd
postconf -e inet_interfaces=loopback-only inet_protocols=ipv4 myhostname=localhost \
  'mydestination=localhost, localhost.localdomain' mynetworks=127.0.0.0/8 home_mailbox=Maildir/ smtpd_tls_security_level=none
newaliases
cat > /etc/dovecot/conf.d/99-syvetor.conf <<EOF
listen = 127.0.0.1
mail_location = maildir:~/Maildir
ssl = no
disable_plaintext_auth = no
EOF
postfix status >/dev/null 2>&1 && postfix reload || postfix start
pidof dovecot >/dev/null && dovecot reload || dovecot

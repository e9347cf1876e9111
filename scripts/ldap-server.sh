#!/usr/bin/env bash
# Local Active Directory for a run (as root, Debian): Samba AD DC, realm SYVETOR.TEST, LDAP on 127.0.0.1:389, no TLS,
# plain simple binds with the user principal name (user@syvetor.test). Usage: ldap-server.sh [user] [password]
set -euo pipefail
user=${1:-anna} pass=${2:-Anna-Pass1}
dpkg -s samba-ad-dc samba-ad-provision >/dev/null 2>&1 || { apt-get update -q; DEBIAN_FRONTEND=noninteractive apt-get install -y -q samba-ad-dc samba-ad-provision; }
if [ ! -f /var/lib/samba/private/sam.ldb ]; then
  # provision refuses Debian's default smb.conf
  [ -f /etc/samba/smb.conf ] && mv /etc/samba/smb.conf /etc/samba/smb.conf.debian
  samba-tool domain provision --realm=SYVETOR.TEST --domain=SYVETOR --server-role=dc --dns-backend=NONE \
    --adminpass=Syvetor-Admin1 --option='interfaces = lo' --option='bind interfaces only = yes'
fi
grep -q 'ldap server require strong auth' /etc/samba/smb.conf ||
  sed -i '/^\[global\]/a\	ldap server require strong auth = no' /etc/samba/smb.conf
samba-tool user show "$user" >/dev/null 2>&1 || samba-tool user add "$user" "$pass"
pidof samba >/dev/null || samba -D

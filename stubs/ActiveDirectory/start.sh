#!/bin/bash
# Stand-in for an Active Directory domain controller: (re)starts OpenLDAP's slapd with the AD-like
# schema (ad.schema) and seed (seed.ldif) of this folder, listening only on ldap://127.0.0.1:3890/.
# Needs, as root, Debian's packages slapd and ldap-utils and nothing else; it does not touch a slapd
# that the package itself may have started on port 389. Each run stops the server a previous run
# started (stop.sh), recreates the data folder /tmp/trackit-ad-slapd and loads the seed afresh.
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN=/tmp/trackit-ad-slapd
URL="ldap://127.0.0.1:3890/"

"$HERE/stop.sh"

rm -rf "$RUN"
mkdir -p "$RUN/data"
sed -e "s|@STUB@|$HERE|g" -e "s|@RUN@|$RUN|g" "$HERE/slapd.conf" > "$RUN/slapd.conf"
/usr/sbin/slapadd -q -f "$RUN/slapd.conf" -l "$HERE/seed.ldif"
/usr/sbin/slapd -f "$RUN/slapd.conf" -h "$URL"

for i in $(seq 1 50); do
    if ldapsearch -x -H "$URL" -b "" -s base -LLL namingContexts > /dev/null 2>&1; then
        echo "slapd (pid $(cat "$RUN/slapd.pid")) serves DC=example,DC=com on $URL"
        exit 0
    fi
    sleep 0.2
done
echo "slapd did not answer on $URL" >&2
exit 1

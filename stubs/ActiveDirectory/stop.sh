#!/bin/bash
# Stand-in for an Active Directory domain controller: stops the slapd that start.sh started (found
# by the pid file in its data folder); does nothing when none runs. Other slapd processes are left.
set -u

RUN=/tmp/trackit-ad-slapd
PIDFILE="$RUN/slapd.pid"

if [ -f "$PIDFILE" ]; then
    pid="$(cat "$PIDFILE")"
    if [ -n "$pid" ] && [ "$(cat "/proc/$pid/comm" 2>/dev/null)" = "slapd" ]; then
        kill "$pid"
        for i in $(seq 1 50); do
            [ -d "/proc/$pid" ] || break
            sleep 0.2
        done
        if [ -d "/proc/$pid" ]; then
            kill -9 "$pid"
        fi
    fi
    rm -f "$PIDFILE"
fi
exit 0

#!/usr/bin/env bash
# Stand-in for the network printer: starts Debian's ippeveprinter (cups-ipp-utils) as an IPP
# Everywhere printer on port 631 at localhost (127.0.0.1), with the attributes in printer.conf.
# It keeps every job's document in /tmp/ippprint-spool. Needs root, for the dbus system bus
# and avahi-daemon that ippeveprinter registers with.
set -e
here=$(cd "$(dirname "$0")" && pwd)
spool=/tmp/ippprint-spool
mkdir -p /run/dbus "$spool"
pgrep -x dbus-daemon > /dev/null || { rm -f /run/dbus/pid; dbus-daemon --system --fork; }
pgrep -x avahi-daemon > /dev/null || { rm -f /run/avahi-daemon/pid; avahi-daemon -D --no-drop-root --no-rlimits; }
# An earlier printer must have let go of port 631 before the new one starts.
if pkill -x ippeveprinter; then
    while pgrep -x ippeveprinter > /dev/null; do sleep 0.1; done
fi
nohup ippeveprinter -a "$here/printer.conf" -n localhost -p 631 -d "$spool" -k -c "$here/print-command.sh" "Test Printer" \
    > /tmp/ippeveprinter.log 2>&1 &
for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/631) 2> /dev/null && exit 0
    sleep 0.2
done
echo "ippeveprinter did not start; see /tmp/ippeveprinter.log" >&2
exit 1

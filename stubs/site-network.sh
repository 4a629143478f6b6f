#!/usr/bin/env bash
# Stand-in for the site network. Runs a command inside a private network namespace that holds
# only loopback and a veth pair with test addresses: veth0 192.0.2.1 (this display) and veth1
# 192.0.2.2 (the devices' side, where the camera stand-ins add their own 192.0.2.x addresses).
# There is no route out, so discovery multicast, HTTP and ping never leave this machine.
# Usage: stubs/site-network.sh COMMAND [ARGUMENT...]
set -euo pipefail
if [ "${OBDATRA_SITE_NETWORK:-}" != inside ]; then
	map_root=$([ "$(id -u)" = 0 ] || echo --map-root-user)
	exec unshare $map_root --net env OBDATRA_SITE_NETWORK=inside "$0" "$@"
fi
ip link set lo up
ip link add veth0 type veth peer name veth1
ip addr add 192.0.2.1/24 dev veth0
ip addr add 192.0.2.2/24 dev veth1
ip link set veth0 up
ip link set veth1 up
exec "$@"

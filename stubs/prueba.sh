#!/bin/bash
# Stand-in for the connectivity check that, on a client's machine, looks at tailscale and at the ssh
# service: it only tries a TCP connection to each host:port it is given, tailscale's and then ssh's.
if [[ $# -ne 2 || $1 != *:* || $2 != *:* ]]; then echo "uso: $0 host:puerto_tailscale host:puerto_ssh" >&2; exit 2; fi
for par in "tailscale $1" "ssh $2"; do
  set -- $par
  echo "probando $1 en $2"
  if timeout 2 bash -c "echo > /dev/tcp/${2%:*}/${2##*:}" 2>/dev/null; then echo "$1=1"; else echo "$1=0"; fi
done

#!/usr/bin/env bash
# Stand-in for the scale, a device that is not rebuilt here. Usage: bash stubs/scale.sh PORT
# socat joins two pseudo-terminals: the library opens PORT as its COM port, and this script
# sends the scale's frames on PORT.scale: "@B\r<weight>\r\n" for each weight line read on
# standard input, and "@C\r\n" for a line "C" (the scale was cleared).
socat pty,rawer,link="$1" pty,rawer,link="$1.scale" &
trap 'kill $!' EXIT
sleep 1
exec 3>"$1.scale"
while read -r line
do
    if [ "$line" = C ]; then printf '@C\r\n'; else printf '@B\r%s\r\n' "$line"; fi >&3
done

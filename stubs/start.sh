#!/bin/sh
# Starts MarkCSharp with its stand-ins (see README): builds it, builds the serial stand-in, copies
# the sample templates into the output folder, gives it COM1 there with socat (the controller's
# end is "ctrl" beside it) and runs it with the serial stand-in preloaded.
# "stubs/start.sh test" does the same for the tests' output folder and runs the tests instead.
set -e
cd "$(dirname "$0")/.."
if [ "$1" = test ]; then
    dotnet build tests/MarkCSharp.Tests
    out=tests/MarkCSharp.Tests/bin/Debug/net48
else
    dotnet build src/MarkCSharp.csproj
    out=src/bin/Debug/net48
fi
gcc -shared -fPIC -o $out/libptymodem.so stubs/serial/ptymodem.c -ldl
cp stubs/templates/*.ezd $out/
root=$PWD
cd $out
socat pty,link=COM1,raw,echo=0 pty,link=ctrl,raw,echo=0 &
socat_pid=$!
trap 'kill $socat_pid' EXIT
while [ ! -e COM1 ] || [ ! -e ctrl ]; do sleep 0.1; done
if [ "$1" = test ]; then
    LD_PRELOAD=$PWD/libptymodem.so dotnet test "$root/tests/MarkCSharp.Tests" --no-build --logger "console;verbosity=normal"
else
    LD_PRELOAD=$PWD/libptymodem.so mono MarkCSharp.exe
fi

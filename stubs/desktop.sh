# Sourced by test.sh and stubs/start.sh from the top folder: builds the ptyserial library and,
# when DISPLAY is unset, starts Xvfb and openbox. What is started, with what the sourcing script
# adds to $started, is stopped when that script exits.
gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
started=""
trap 'kill $started 2>/dev/null' EXIT
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    Xvfb $DISPLAY -screen 0 1024x768x24 & started="$!"
    sleep 1
    openbox & started="$! $started"
    sleep 1
fi

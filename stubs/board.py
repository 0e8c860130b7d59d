#!/usr/bin/env python3
"""Stand-in for the EEG acquisition board (a device), not part of the program.

Usage: board.py VALUES_FILE [LINK]   (LINK defaults to /dev/ttyUSB0; writing /dev needs root)

Makes a pseudo-terminal and links its port under LINK, where SerialPort.GetPortNames() finds
it. On "t" it sends the file's values from the top, one value a text line, as the board sends
channel 1, 2 and 3 of each sample in turn, 250 samples a second. "s" stops it. At the file's
end it sends nothing more. Each command it takes is printed on its own line.
"""
import os, select, sys, time, tty

values = open(sys.argv[1]).read().split()
link = sys.argv[2] if len(sys.argv) > 2 else '/dev/ttyUSB0'
master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
os.close(slave)
print('board on', link, flush=True)
sending, pos, due = False, 0, time.monotonic()
while True:
    if select.select([master], [], [], max(0, due - time.monotonic()))[0]:
        try:
            command = os.read(master, 100)
        except OSError:  # no one has the port open
            time.sleep(0.01)
            command = b''
        for c in command.decode('ascii', 'replace'):
            if c == 't':
                sending, pos, due = True, 0, time.monotonic()
            elif c == 's':
                sending = False
            if c in 'ts':
                print(c, flush=True)
    if time.monotonic() >= due:
        due += 0.004
        if sending and pos < len(values):
            try:
                os.write(master, ''.join(v + '\n' for v in values[pos:pos + 3]).encode())
            except OSError:
                sending = False
            pos += 3

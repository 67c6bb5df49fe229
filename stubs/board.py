#!/usr/bin/env python3
"""Stand-in for the RENTERO boost-controller board, a device that can't be had here.

It opens a pseudo-terminal in raw mode, links it as COM<n> in the working folder (the program,
started in the same folder, opens that name) and answers the board protocol of shared/board.md
until stopped. Live data come from a small simulated engine; settings, maps, fault codes and
firmware are kept from what the program sends.

    python3 stubs/board.py COM5 [--pro] [--codes 2A82,29CD] [--vin RENTERO00001]
"""
import argparse
import os
import pty
import select
import signal
import sys
import time
import tty

SENSOR = {1: 7.045, 2: 5.909, 3: 4.39}
RPMS = [1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000]


class Board:
    def __init__(self, pro, codes, vin):
        self.pro = pro
        self.codes = codes
        self.vin = vin
        self.map = 1
        self.streaming = False
        self.clock0 = time.monotonic()
        self.firmware = True
        self.loader = False
        self.block_addr = None
        self.flash = bytearray(b"\xff" * 65536)
        # settings in the raw units of the R and T frames
        self.cells = [100 + 10 * i for i in range(12)]
        self.sensor = 0
        self.limit3 = 200
        self.fuel = [100] * 9
        self.timing = 0
        self.cps = [50] * 12
        self.s = {"t": 220, "u": 60, "v": 150, "x": 180, "w": 50, "@": 20, "m": 10, "o": 0, "P": 50, "Q": 0,
                  "R": 0, "S": 3000, "T": 7000, "U": 10, "V": 0, "+": 100, "`": 0, "#": 0, "{": 3, "}": 12,
                  "|": 5, "n": 0, "p": 30, "r": 0, "s": 0}

    # ---- the simulated engine: idle, a wide-open-throttle pull, back to idle, every 14 s
    def engine(self):
        t = (time.monotonic() - self.clock0) % 14.0
        if t < 4.0:
            rpm, tps = 850 + int(20 * (t % 1)), 2
        elif t < 10.0:
            rpm, tps = 2000 + int((t - 4.0) * 830), 95
        else:
            rpm, tps = 6980 - int((t - 10.0) * 1530), 0
        factor = SENSOR.get(self.sensor, 10)
        i = min(max((rpm - 1500) // 500, 0), 11)
        target = self.cells[i] / factor if tps > 40 else 0.0
        boost = target * min(1.0, max(0.0, (rpm - 1800) / 1500.0))
        return rpm, tps, boost, target, factor

    def live(self):
        rpm, tps, boost, target, factor = self.engine()
        ms = int((time.monotonic() - self.clock0) * 1000) + 1
        wot = tps > 40
        speed = rpm // 40
        frames = [("H", ms), ("A", rpm), ("B", round(boost * factor)), ("j", round(boost * factor * 0.98)),
                  ("C", tps), ("D", int(min(255, boost * 9))), ("E", 10 + tps // 2), ("G", 30 + tps // 10),
                  ("<", 0), (">", 0), ("f", 30), ("e", 80), ("&", 600 + rpm // 10), ("k", 3), ("!", 3 if wot else 2),
                  ("l", speed), ("^", "14.7" if not wot else "12.1"), ("%", 20 if wot else 0), ("$", 95),
                  ("-", 128), (":", 147 if not wot else 118), ("L", 512), ("M", round(boost * 10)),
                  (")", 150 + rpm // 100), ("(", 140 + rpm // 100), ("z", 5), ("*", round(boost * 9)),
                  ("N", round(target * factor)), ("W", 1 if wot else 0), ("=", 412), ("X", 2000 + tps),
                  ("~", 0), ("I", 0), ("J", 15 if rpm > 6000 else 0), ("O", 0), ("K", 0), ("y", 0), ("[", 0),
                  ("\\", 0), ("]", 11), ("_", 12), ("b", 13), ("c", 14), ("d", 15), ("g", 16), ("h", 200 + rpm // 20),
                  ("i", 190 + rpm // 20), ("F", self.map)]
        return "".join("%s%s" % f for f in frames).encode()

    def identity(self):
        return ("q5/250//%d" % (15 if self.pro else 1)).encode() + b"Z" + self.vin.encode().ljust(12, b"\0")[:12]

    def settings(self):
        return "".join("%s%d" % (k, v) for k, v in self.s.items()).encode()

    def map_block(self):
        if self.pro:
            cells = b"".join(bytes([c >> 8 & 255, c & 255]) for c in self.cells)
        else:
            cells = bytes(c & 255 for c in self.cells)
        block = cells + bytes([self.sensor, self.limit3] + self.fuel + [self.timing] + self.cps)
        return b"a" + block + ("F%d" % self.map).encode()

    # ---- frames written by the program
    def save_r(self, d):
        """d: the data bytes 1..n of the R frame (index 0 is byte 1)."""
        n = 24 if self.pro else 12
        if self.pro:
            self.cells = [d[2 * i] * 256 + d[2 * i + 1] for i in range(12)]
            self.s["t"] = d[24] * 256 + d[25]
            d = d[n + 2:]
        else:
            self.cells = list(d[:12])
            self.s["t"] = d[12]
            d = d[13:]
        keys = ["u", "m", "v", "n", "s", "o", "p", "+", "r", "x", "`"]
        for k, v in zip(keys, d):
            self.s[k] = v
        self.sensor, self.limit3 = d[11], d[12]
        self.fuel = list(d[13:22])
        self.timing = d[22]
        self.cps = list(d[23:35])

    def save_t(self, d):
        words = [d[2 * i] * 256 + d[2 * i + 1] for i in range(12)]
        self.s["P"], self.s["Q"] = words[0], words[1]
        self.s["R"] = d[4]
        for k, v in zip(["S", "T", "U", "V", "w", "@", "{", "}", "|"], words[3:]):
            self.s[k] = v


class Link:
    def __init__(self, name, board):
        self.board = board
        self.master, slave = pty.openpty()
        tty.setraw(slave)
        self.slave = slave
        self.name = name
        if os.path.lexists(name):
            os.remove(name)
        os.symlink(os.ttyname(slave), name)
        self.buf = bytearray()
        self.last_rx = time.monotonic()
        self.next_packet = 0.0

    def send(self, data):
        os.write(self.master, data)

    def read(self, timeout):
        r, _, _ = select.select([self.master], [], [], timeout)
        if r:
            try:
                self.buf += os.read(self.master, 4096)
                self.last_rx = time.monotonic()
            except OSError:
                pass

    def take(self, n):
        """Waits up to 2 s for n bytes and returns them, or None."""
        end = time.monotonic() + 2.0
        while len(self.buf) < n and time.monotonic() < end:
            self.read(0.05)
        if len(self.buf) < n:
            return None
        out = bytes(self.buf[:n])
        del self.buf[:n]
        return out

    def run(self):
        b = self.board
        while True:
            self.read(0.005)
            now = time.monotonic()
            if b.streaming and now >= self.next_packet:
                self.send(b.live())
                self.next_packet = now + 0.05
            if not self.buf:
                continue
            if b.loader and b.block_addr is not None:
                # a firmware block comes 64 bytes at once; a lone byte followed by silence is a command
                if len(self.buf) < 64 and (len(self.buf) > 1 or now - self.last_rx < 0.015):
                    continue
                if len(self.buf) >= 64:
                    block = self.take(64)
                    b.flash[b.block_addr:b.block_addr + 64] = block
                    print("block %d" % b.block_addr, flush=True)
                    b.block_addr += 64
                    self.send(b"F")
                    continue
            c = chr(self.buf.pop(0))
            print("command %r" % c, flush=True)
            self.command(c)

    def command(self, c):
        b = self.board
        if b.loader:
            if c == "E":
                self.send(b";")
            elif c == "U":
                b.flash[:] = b"\xff" * 65536
                b.firmware = False
                self.send(b"\x55")
            elif c == "V":
                b.block_addr = 2048 if b.pro else 1024
                self.send(b"F")
            elif c == "W":
                lo, hi = (2048, 65280) if b.pro else (1024, 32768)
                self.send(b"%dW" % sum(b.flash[lo:hi]))
            elif c == "Y" and self.take(1) == b"X":
                b.loader, b.block_addr, b.firmware = False, None, True
            return
        if c == "B":
            b.streaming = False
        elif c == "A":
            b.streaming = True
        elif c == "C":
            b.clock0 = time.monotonic()
        elif c == "E":
            self.send(b.live() if b.firmware else b";")
        elif c == "$":
            self.send(b.identity())
        elif c == "#":
            self.send(b.settings())
        elif c == "J":
            self.send(b.map_block())
        elif c == "M":
            d = self.take(2)
            if d:
                b.map = d[0] * 256 + d[1]
        elif c == "R":
            n = 61 if b.pro else 48
            d = self.take(n + 2)
            if d and sum(d[:n]) % 256 == d[n] and d[n + 1] == ord("#"):
                b.save_r(d[:n])
                print("saved R frame", flush=True)
            else:
                print("dropped R frame", flush=True)
        elif c == "T":
            d = self.take(26)
            if d and sum(d[:24]) % 256 == d[24] and d[25] == ord("$"):
                b.save_t(d[:24])
                print("saved T frame", flush=True)
            else:
                print("dropped T frame", flush=True)
        elif c == "G":
            self.send("".join(b.codes).encode() + b";")
        elif c == "H":
            b.codes = []
        elif c == "F":
            d = self.take(2)
            if d:
                print("gauge test speed %d rpm %d" % (d[0], d[1]), flush=True)
        elif c == "Z":
            if self.take(1) == b"Y":
                b.loader, b.streaming = True, False
        elif c == "U":
            if self.take(1) == b"T":
                self.send(b"Y2;")


def main():
    ap = argparse.ArgumentParser(description="RENTERO board stand-in on a pseudo-terminal")
    ap.add_argument("port", help="name to link in the working folder, e.g. COM5")
    ap.add_argument("--pro", action="store_true", help="board type 15: Pro block and frame sizes")
    ap.add_argument("--codes", default="", help="comma-separated stored fault codes")
    ap.add_argument("--vin", default="RENTERO00001", help="VIN, 12 bytes are sent")
    args = ap.parse_args()
    board = Board(args.pro, [c for c in args.codes.split(",") if c], args.vin)
    link = Link(args.port, board)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    print("board on %s (%s)" % (args.port, os.ttyname(link.slave)), flush=True)
    try:
        link.run()
    finally:
        if os.path.islink(args.port):
            os.remove(args.port)


if __name__ == "__main__":
    main()

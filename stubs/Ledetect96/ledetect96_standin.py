#!/usr/bin/env python3
"""Plain stand-in of the Ledetect96 plate reader (the real device is not on these machines).

It opens a pseudo-terminal, prints the port name to connect to, and answers the reader's commands:

  RS            serial number                 "RS:nnnn"
  RF            firmware version              "RF:<version>"
  RLsf<n>       light cylinder slot n (1..6)  "RLsf<n>:<serial, 4>:<wavelength, 3>"
                (an empty slot answers its slot number for both)
  EL<n>         eject light cylinder slot n   "EL<n>" (the slot is empty until filled again)
  RP            plate position                "RP:I" in, "RP:O" out, "RP:U" unknown
  OD            plate out                     "OD"
  ID            plate in                      "ID"
  YI            plate transport init          "YI" (the plate is in afterwards)
  PI            calibration                   "PI"
  SH<m>:<sss>   shake                         "SH"
  MNaf<wl>      measure the plate at wl       "MN"
  RN            read the last plate: 21 characters of header, then per column 8 values of 5
                characters (1/10000 OD, "-" and 4 digits when negative) each followed by ";",
                and 6 characters closing the column
Every reply ends with CR. Unknown commands answer "ER".

The plate file: per wavelength a line "<wavelength>" followed by 8 lines (rows A..H) of 12 OD values;
a wavelength not in the file reads 0.

Lines on standard input steer it: "busy <n>" answers "RY" to the next n commands,
"slot <n> <serial> <wavelength>" puts a light cylinder into slot n; each line is answered "ok"
on standard output once it is in force.

usage: ledetect96_standin.py [--serial nnnn] [--plate FILE] [--slot n:serial:wavelength ...]
"""
import argparse
import os
import pty
import select
import sys
import termios
import tty


def read_plate_file(path):
    plates = {}
    if not path:
        return plates
    lines = [line.split() for line in open(path) if line.strip()]
    i = 0
    while i + 8 < len(lines) and len(lines[i]) == 1:
        wavelength = int(lines[i][0])
        plates[wavelength] = [[float(v) for v in lines[i + 1 + r]] for r in range(8)]
        i += 9
    return plates


class Reader:
    def __init__(self, serial, plates, slots):
        self.serial = serial
        self.plates = plates
        self.slots = {n: (n, n) for n in range(1, 7)}
        self.slots.update(slots)
        self.position = "U"
        self.last_plate = None
        self.busy = 0

    def answer(self, command):
        if self.busy > 0:
            self.busy -= 1
            return "RY"
        if command == "RS":
            return "RS:" + self.serial
        if command == "RF":
            return "RF:1.00"
        if command.startswith("RLsf"):
            n = int(command[4:])
            serial, wavelength = self.slots[n]
            return "RLsf%d:%04d:%03d" % (n, serial, wavelength)
        if command.startswith("EL"):
            n = int(command[2:])
            self.slots[n] = (n, n)
            return command
        if command == "RP":
            return "RP:" + self.position
        if command == "OD":
            self.position = "O"
            return "OD"
        if command in ("ID", "YI"):
            self.position = "I"
            return command
        if command == "PI" or command.startswith("SH"):
            return command[:2]
        if command.startswith("MNaf"):
            wavelength = int(command[4:])
            self.last_plate = self.plates.get(wavelength, [[0.0] * 12 for _ in range(8)])
            return "MN"
        if command == "RN" and self.last_plate is not None:
            text = "RN:PLATE DATA 1/10000"
            for c in range(12):
                for r in range(8):
                    value = int(round(self.last_plate[r][c] * 10000))
                    text += ("-%04d" % -value if value < 0 else "%05d" % value) + ";"
                text += "|C%02d| " % (c + 1)
            return text
        return "ER"


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--serial", default="0815")
    parser.add_argument("--plate")
    parser.add_argument("--slot", action="append", default=[])
    args = parser.parse_args()
    slots = {}
    for slot in args.slot:
        n, serial, wavelength = (int(v) for v in slot.split(":"))
        slots[n] = (serial, wavelength)
    reader = Reader(args.serial, read_plate_file(args.plate), slots)

    master, slave = pty.openpty()
    tty.setraw(slave)
    tty.setraw(master)
    print(os.ttyname(slave), flush=True)

    received = b""
    stdin_open = True
    while True:
        readable, _, _ = select.select([master] + ([sys.stdin] if stdin_open else []), [], [])
        if sys.stdin in readable:
            line = sys.stdin.readline()
            if not line:
                stdin_open = False
            elif line.startswith("busy"):
                reader.busy = int(line.split()[1])
            elif line.startswith("slot"):
                n, serial, wavelength = (int(v) for v in line.split()[1:])
                reader.slots[n] = (serial, wavelength)
            if line:
                print("ok", flush=True)
        if master in readable:
            received += os.read(master, 1024)
            while b"\r" in received:
                command, received = received.split(b"\r", 1)
                reply = reader.answer(command.decode("ascii").strip())
                os.write(master, (reply + "\r").encode("ascii"))


if __name__ == "__main__":
    main()

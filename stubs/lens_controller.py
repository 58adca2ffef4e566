#!/usr/bin/env python3
"""Stand-in for a serial lens controller, so the program can be run and tested without the hardware.

It talks the controller's line protocol on one end of a pty pair (see serial.sh) and takes
test commands (lens attach/detach, zoom, focus, inputs, XMODEM error injection) from a FIFO.
"""
import argparse
import os
import select
import sys
import termios
import time

SOH, EOT, ACK, NAK, CAN = 0x01, 0x04, 0x06, 0x15, 0x18
BAUDS = {9600, 19200, 38400, 57600, 115200, 230400}
SPEEDS = {getattr(termios, 'B%d' % r): r for r in
          (50, 75, 110, 134, 150, 200, 300, 600, 1200, 1800, 2400, 4800, 9600, 19200, 38400,
           57600, 115200, 230400, 460800, 500000, 576000, 921600, 1000000)
          if hasattr(termios, 'B%d' % r)}

# id: (zoom min, zoom max, a1, a2, close short, close long, fmin, fmax, focus scale [(cm, pos)] or None)
LENSES = {
    '24-105': (24, 105, 40, 40, 220, 220, 1200, 3700,
               [(45, 1250), (70, 1700), (100, 2150), (150, 2600), (300, 3100), (1000, 3550)]),
    '50': (50, 50, 18, 18, 220, 220, 500, 1400,
           [(45, 520), (60, 700), (100, 950), (200, 1200), (500, 1350)]),
    '70-200': (70, 200, 28, 28, 320, 320, 2000, 3500,
               [(140, 2050), (200, 2400), (300, 2800), (500, 3100), (1000, 3350)]),
    '18-55': (18, 55, 35, 56, 220, 360, 100, 900, None),
}


def log(msg):
    print(msg, flush=True)


def clamp(v, lo, hi):
    return max(lo, min(hi, v))


class Controller:
    def __init__(self, a):
        self.a = a
        self.dev = os.open(a.device, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
        # Held open for our whole life so socat never sees the host side closed; never read.
        self.host = os.open(a.host_port, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
        if os.path.exists(a.control):
            os.unlink(a.control)
        os.mkfifo(a.control)
        self.ctl = os.open(a.control, os.O_RDWR | os.O_NONBLOCK)
        self.ctlbuf = b''
        self.buf = b''
        self.pending = []          # (due time, bytes)
        self.mode = 'library'      # or 'bootloader'
        self.rx = 'cmd'            # 'cmd', 'xmodem' or 'licence'
        self.library_present = True
        self.verbose = self.legacy = False
        self.baud = a.baud
        self.gpio = [2, 2]         # 0 = low output, 1 = high output, 2 = input (as at power-up)
        self.level = [False, False]
        self.manual_focus = False
        self.ut_running, self.ut_total, self.ut_next = False, 0, 0.0
        self.xm_fail, self.xm_last = None, 0.0
        self.set_lens(None if a.lens == 'none' else a.lens)

    def set_lens(self, lid):
        self.lens = lid
        if lid:
            L = LENSES[lid]
            self.zoom, self.focus, self.iris = L[0], L[6], 0

    # ---- output ----
    def write(self, data):
        try:
            os.write(self.dev, data)
        except BlockingIOError:
            log('tx dropped (nobody reading)')

    def send(self, text, delay=0.0):
        if delay:
            self.pending.append((time.monotonic() + delay, text.encode() + b'\r'))
        else:
            self.write(text.encode() + b'\r')

    def flags(self):
        f = 0
        for p in (0, 1):
            if self.gpio[p] == 2:
                f |= 1 << p
            if self.gpio[p] == 1 or (self.gpio[p] == 2 and self.level[p]):
                f |= 4 << p
        if self.manual_focus:
            f |= 0x20
        return '#:%02X' % f

    def libstring(self):
        return 'Canon EF-232 Library %da' % self.a.revision

    # ---- input from the host ----
    def on_device(self, data):
        host = SPEEDS.get(termios.tcgetattr(self.host)[5])
        if host != self.baud:
            log('baud mismatch host=%s device=%d' % (host, self.baud))
            return
        self.buf += data
        while self.buf:
            if self.rx == 'cmd':
                i = min((self.buf.find(c) for c in (b'\r', b'\n') if c in self.buf), default=-1)
                if i < 0:
                    break
                line, self.buf = self.buf[:i], self.buf[i + 1:]
                line = line.decode('latin-1').strip()
                if line:
                    log('rx ' + line)
                    self.command(line)
            elif self.rx == 'licence':
                n = min(self.lic_left, len(self.buf))
                self.lic_left -= n
                self.buf = self.buf[n:]
                if self.lic_left == 0:
                    self.send('ERR5')
                    log('licence refused')
                    self.mode, self.rx = 'library', 'cmd'
            elif not self.xmodem_step():
                break

    def command(self, c):
        rev, boot = self.a.revision, self.mode == 'bootloader'
        if c.startswith('routeesc,') or c.startswith('rm ') or c in ('wc', 'cl'):
            self.send('OK')
        elif c in ('tu0', 'tu1'):
            self.send('OK')
            self.ut_running = c == 'tu1'
            if self.ut_running:
                self.ut_total, self.ut_next = 0, time.monotonic() + 0.2
        elif c == 'vs':
            self.send('s:BEv1.19' if boot else 's:C2v%d' % rev)
        elif c == 'ex':
            self.mode = 'bootloader'
            self.send('In bootloader')
        elif c == 'hv':
            self.send('5.1')
        elif c == 'bv':
            self.send('1.19')
        elif c == 'sn 1':
            self.send(self.a.serial)
        elif c == 'qp':
            self.send(str(self.a.port_type))
        elif c.startswith('rt'):
            self.send('ERR20')
        elif c.startswith('br'):
            rate = int(c[2:]) * 100 if c[2:].isdigit() else 0
            if rate in BAUDS:
                self.send('OK')
                self.baud = rate
                log('baud %d' % rate)
            else:
                self.send('ERR6')
        elif c == 'lv 1':
            self.send(self.libstring() if self.library_present else 'No library found')
        elif c == 'bl':
            if self.library_present:
                self.mode = 'library'
                self.send(self.libstring())
            else:
                self.send('No library found')
        elif (c.startswith('xm') and rev < 18) or (c.startswith('fupdate ') and rev >= 18) \
                or c.startswith('lu'):
            if not boot:
                self.send('ERR10')
            elif c.startswith('lu'):
                self.send('OK')
                self.rx, self.lic_left = 'licence', 128
            elif c.startswith('xm'):
                if c[2:] == self.a.serial:
                    self.send('OK')
                    self.xmodem_start(None)
                else:
                    self.send('ERR3')
            else:
                p = c.split()
                if len(p) == 3 and p[2].isdigit():
                    self.send('OK')
                    self.xmodem_start(int(p[2]))
                else:
                    self.send('ERR6')
        else:
            self.lens_command(c)

    def lens_command(self, c):
        known = c in ('lp', 'ls', 'la', 'fp', 'in', 'ds1', 'mm0', 'sm29', 'sm0', 'gs', 'sr1', 'sr0') \
            or c[:2] in ('fa', 'ma', 'sg') or c.startswith('se9,')
        if not known:
            return self.send('ERR1')
        if self.mode == 'bootloader':
            return self.send('ERR10')
        if not self.lens:
            return self.send('ERR12')
        zmin, zmax, a1, a2, c1, c2, fmin, fmax, scale = LENSES[self.lens]
        try:
            if c == 'lp':
                self.send('%dmm,%dmm,f%d,f%d' % (zmin, zmax, a1, a2))
            elif c == 'ls':
                t = (self.zoom - zmin) / (zmax - zmin) if zmax > zmin else 0
                self.send('@:%dmm,f%d,f%d' % (self.zoom, round(a1 + (a2 - a1) * t), round(c1 + (c2 - c1) * t)))
            elif c == 'la':
                self.send('OK')
                self.send('DONE:LA', 0.3)
            elif c == 'fp':
                self.send('fmin:%d fmax:%d current:%d' % (fmin, fmax, self.focus))
            elif c.startswith('fa'):
                n = int(c[2:])
                self.send('OK')
                self.focus = clamp(n, fmin, fmax)
                log('focus %d' % self.focus)
                self.send('%%:%X' % self.focus)
            elif c == 'in':
                self.send('OK')
                self.iris = 0
                log('iris 0')
                self.send('&:00')
            elif c.startswith('ma'):
                n = int(c[2:])
                self.send('OK')
                self.iris = clamp(n, 0, 63)
                log('iris %d' % self.iris)
                self.send('&:%02X' % (2 * self.iris))
            elif c.startswith('sg'):
                p, s = (int(x) for x in c[2:].split(','))
                if p not in (0, 1) or s not in (0, 1, 2):
                    raise ValueError
                self.send('OK')
                self.gpio[p] = s
                log('gpio %d %d' % (p, s))
                self.send(self.flags())
            elif c == 'ds1':
                self.send('OK')
                if scale:
                    for i, (cm, pos) in enumerate(scale, 1):
                        self.send('$:%X:%X:%X' % (cm, round(cm / 2.54), pos), 0.02 * i)
                    self.send('$:DONE', 0.02 * (len(scale) + 1))
                else:
                    self.send('$:ERR25')
            elif c.startswith('se9,'):
                n = int(c[4:])
                self.send('OK')
                log('speed %d' % n)
            else:
                self.send('OK')
        except ValueError:
            self.send('ERR6')

    # ---- XMODEM receive (checksum mode) ----
    def xmodem_start(self, count):
        self.rx, self.xm_count, self.xm_data, self.xm_block = 'xmodem', count, b'', 1
        self.xm_kind, self.xm_fail = self.xm_fail, None
        self.xm_first, self.xm_last = True, time.monotonic()
        self.xm_nak = self.xm_last
        if self.xm_kind != 'silent':
            self.write(bytes([NAK]))

    def xmodem_end(self, msg):
        self.rx = 'cmd'
        log(msg)

    def xmodem_step(self):
        """Handle what is at the head of self.buf; return False if more bytes are needed."""
        b = self.buf[0]
        if b == EOT:
            self.buf = self.buf[1:]
            self.write(bytes([ACK]))
            n = len(self.xm_data) if self.xm_count is None else min(self.xm_count, len(self.xm_data))
            self.library_present = True
            self.xmodem_end('xmodem accepted %d blocks (%d bytes)' % (len(self.xm_data) // 128, n))
        elif b in (CAN, 0):
            self.buf = self.buf[1:]
            self.write(b'\r')
            self.xmodem_end('xmodem cancelled by host')
        elif b != SOH:
            self.buf = self.buf[1:]   # noise between packets
        elif len(self.buf) < 132:
            return False
        else:
            pkt, self.buf = self.buf[:132], self.buf[132:]
            first, self.xm_first = self.xm_first, False
            kind = self.xm_kind
            if first and kind in ('err', 'error', 'overlap', 'cancel'):
                self.write({'err': b'ERR17\r', 'error': b'Error:38:Bad image\r',
                            'overlap': b'Error:37:Image overlaps\r',
                            'cancel': bytes([CAN, CAN])}[kind])
                self.xmodem_end('xmodem aborted (injected %s)' % kind)
                return True
            good = pkt[1] + pkt[2] == 255 and sum(pkt[3:131]) & 0xFF == pkt[131]
            if kind == 'nak':
                self.write(bytes([NAK]))
            elif good and pkt[1] == self.xm_block:
                self.xm_data += pkt[3:131]
                self.xm_block = (self.xm_block + 1) & 0xFF
                self.write(bytes([ACK]))
            elif good and self.xm_data and pkt[1] == (self.xm_block - 1) & 0xFF:
                self.write(bytes([ACK]))
            else:
                log('xmodem block %d rejected' % pkt[1])
                self.write(bytes([NAK]))
        return True

    # ---- control FIFO ----
    def control(self, line):
        log('ctl ' + line)
        w = line.split()
        if not w:
            return
        cmd, arg = w[0], w[1:]
        try:
            if cmd == 'attach' and arg and arg[0] in LENSES:
                self.set_lens(arg[0])
                self.send('Lens Connected')
                log('lens attached ' + arg[0])
            elif cmd == 'detach':
                self.lens = None
                self.send('Lens Disconnected')
                log('lens detached')
            elif cmd == 'zoom' and arg and self.lens:
                L = LENSES[self.lens]
                self.zoom = clamp(int(arg[0]), L[0], L[1])
                log('zoom %d' % self.zoom)
            elif cmd == 'focus' and arg and self.lens:
                L = LENSES[self.lens]
                self.focus = clamp(int(arg[0]), L[6], L[7])
                log('focus %d' % self.focus)
                self.send('%%:%X' % self.focus)
            elif cmd == 'mf' and arg and arg[0] in ('on', 'off'):
                self.manual_focus = arg[0] == 'on'
                self.send(self.flags())
            elif cmd == 'input' and len(arg) == 2 and arg[0] in ('0', '1') and arg[1] in ('high', 'low'):
                self.level[int(arg[0])] = arg[1] == 'high'
                self.send(self.flags())
            elif cmd == 'xmodem-fail' and arg and arg[0] in ('nak', 'err', 'error', 'overlap', 'cancel', 'silent'):
                self.xm_fail = arg[0]
            elif cmd == 'ut-total' and arg:
                self.ut_total = int(arg[0])
            elif cmd == 'quit':
                log('quit')
                sys.exit(0)
            else:
                log('ctl ignored: ' + line)
        except ValueError:
            log('ctl ignored: ' + line)

    # ---- main loop ----
    def timers(self):
        now = time.monotonic()
        due = [p for p in self.pending if p[0] <= now]
        if due:
            self.pending = [p for p in self.pending if p[0] > now]
            for _, data in sorted(due, key=lambda p: p[0]):
                self.write(data)
        if self.ut_running and now >= self.ut_next:
            self.ut_next += 0.2
            if self.ut_total + 100 > 65500:
                self.ut_total = 0
                self.send('ut:roll')
            else:
                self.ut_total += 100
                t = self.ut_total
                self.send('ut:%d:%d:%d' % (t, t // 1000, t // 2500))
        if self.rx == 'xmodem' and self.xm_first and self.xm_kind != 'silent' and now - self.xm_nak >= 1:
            self.xm_nak = now      # a receiver repeats its NAK until the first block comes
            self.write(bytes([NAK]))
        if self.rx == 'xmodem' and now - self.xm_last > 10:
            self.buf = b''
            self.xmodem_end('xmodem timeout')

    def run(self):
        log('started lens=%s revision=%d baud=%d' % (self.lens, self.a.revision, self.baud))
        while True:
            r, _, _ = select.select([self.dev, self.ctl], [], [], 0.01)
            if self.dev in r:
                try:
                    data = os.read(self.dev, 4096)
                except (BlockingIOError, OSError):
                    data = b''
                if data:
                    self.xm_last = time.monotonic()
                    self.on_device(data)
            if self.ctl in r:
                self.ctlbuf += os.read(self.ctl, 4096)
                *lines, self.ctlbuf = self.ctlbuf.split(b'\n')
                for line in lines:
                    self.control(line.decode('latin-1').strip())
            self.timers()


def main():
    ap = argparse.ArgumentParser(description='Stand-in for a serial lens controller')
    ap.add_argument('--device', required=True)
    ap.add_argument('--host-port', required=True)
    ap.add_argument('--control', required=True)
    ap.add_argument('--lens', default='24-105', choices=list(LENSES) + ['none'])
    ap.add_argument('--revision', type=int, default=20)
    ap.add_argument('--baud', type=int, default=115200)
    ap.add_argument('--port-type', type=int, default=1)
    ap.add_argument('--serial', default='11042')
    Controller(ap.parse_args()).run()


if __name__ == '__main__':
    main()

#!/usr/bin/env python3
"""Device stand-in: plays one reader (or handheld) for a given protocol, on a TCP port of this machine or on a COM
port (a pseudo-terminal linked as COM<n> in a folder), answers what the driver sends as far as it must, and sends
the tags given on the command line in that reader's frames. It holds no driver logic.

    device.py PROTOCOL [--tcp PORT]... [--connect PORT [--bind ADDRESS]] [--com COMn] [--link-dir DIR] [--eol LF|CR|CRLF] [--delay S] [--repeat S] TAG...

A TAG is EPC[:ANTENNA[:RSSI]] (plain lines for the line protocol). `device.py --help` lists the protocols.
"""
import argparse
import os
import socket
import struct
import sys
import threading
import time
import tty

TRACE = False
EOLS = {'LF': b'\n', 'CR': b'\r', 'CRLF': b'\r\n'}


class Link:
    """A byte stream to the driver: a TCP connection or the master side of a pty."""

    def __init__(self, sock=None, fd=None):
        self.sock, self.fd, self.buffer = sock, fd, b''

    def read(self, timeout=None):
        """Some bytes; b'' when the other side has closed, None on timeout."""
        import select
        source = self.sock if self.sock else self.fd
        if not select.select([source], [], [], timeout)[0]:
            return None
        try:
            data = self.sock.recv(4096) if self.sock else os.read(self.fd, 4096)
            if TRACE:
                sys.stderr.write('<- %s\n' % data.hex(' '))
            return data
        except OSError:
            return b'' if self.sock else None   # a pty reads EIO while no one has it open

    def write(self, data):
        if TRACE:
            sys.stderr.write('-> %s\n' % data.hex(' '))
        if self.sock:
            self.sock.sendall(data)
        else:
            os.write(self.fd, data)

    def write_split(self, data):
        """Writes data in two TCP segments, as a busy network may deliver it."""
        self.write(data[:20])
        time.sleep(0.2)
        self.write(data[20:])

    def until(self, marker, timeout=30):
        """Reads until marker; returns what came before it, or None."""
        end = None if timeout is None else time.time() + timeout
        while marker not in self.buffer:
            data = self.read(None if end is None else max(0.0, end - time.time()))
            if not data:
                return None
            self.buffer += data
        head, self.buffer = self.buffer.split(marker, 1)
        return head

    def frame(self, timeout=30):
        """One burst of bytes (a driver write), buffered bytes first."""
        if self.buffer:
            data, self.buffer = self.buffer, b''
            return data
        data = self.read(timeout)
        time.sleep(0.05)
        more = self.read(0)
        while more:
            data += more
            more = self.read(0.05)
        return data

    def drain(self):
        """Reads and drops everything until the other side closes."""
        while self.read(None) not in (b'', None) or self.sock is None:
            pass


def tag_fields(tag):
    parts = tag.split(':')
    return parts[0], int(parts[1]) if len(parts) > 1 and parts[1] else 1, int(parts[2]) if len(parts) > 2 else -50


def checksum(data):
    return sum(data) & 0xFF


# ---- line protocols ---------------------------------------------------------------------------------------------

def line(link, tags, args):
    """One tag a line (the SDK stand-ins' line mode, and the line-text readers); --repeat resends them."""
    time.sleep(args.delay)
    while True:
        for tag in tags:
            link.write(tag.encode('utf-8') + EOLS[args.eol])
        if not args.repeat:
            break
        time.sleep(args.repeat)
    link.drain()


def http(link, tags, args):
    """Maspro LAN models: every GET is answered with the tags, one a line."""
    request = link.until(b'\r\n\r\n')
    if request is None:
        return
    body = ''.join(tag_fields(t)[0] + '\n' for t in tags).encode()
    link.write(b'HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: %d\r\n\r\n' % len(body) + body)


def pcsc(link, tags, args):
    """PC/SC reader (winscard stand-in): READER gives --reader, UID the first tag's UID."""
    while True:
        request = link.until(b'\n', timeout=None)
        if request is None:
            return
        answer = args.reader if request.strip() == b'READER' else (tags[0] if tags else '')
        link.write(answer.encode() + b'\n')


# ---- network readers --------------------------------------------------------------------------------------------

def alien(link, tags, args):
    """Alien readers: the text protocol on port 23 (AlienReader polls "get taglist"; the SDK's clsReader sets the
    notify or stream address and AutoMode ON, after which the reader sends its tags there)."""
    link.write(b'Username>')
    settings = {}
    while True:
        command = link.until(b'\r\n', timeout=None)
        if command is None:
            return
        command = command.lstrip(b'\x01').decode()
        if command.lower() == 'get taglist':
            items = ''.join('<Alien-RFID-Tag><TagID>%s</TagID><Antenna>%d</Antenna></Alien-RFID-Tag>' % tag_fields(t)[:2] for t in tags)
            link.write(('<Alien-RFID-Tag-List>' + items + '</Alien-RFID-Tag-List>\r\n\0').encode())
            continue
        if command.lower() == 'quit':
            return
        if command.lower().startswith('set ') and '=' in command:
            name, value = command[4:].split('=', 1)
            settings[name.strip().lower()] = value.strip()
        link.write(b'ok\r\n\0')
        if command.lower().startswith('set automode') and settings.get('automode', '').upper() == 'ON':
            threading.Thread(target=alien_push, args=(settings, tags), daemon=True).start()


def alien_push(settings, tags):
    time.sleep(1)
    if settings.get('notifymode', '').upper() == 'ON':
        address = settings.get('notifyaddress')
        message = ''.join('Tag:%s, Disc:0, Last:0, Count:1, Ant:%d\r\n' % tag_fields(t)[:2] for t in tags) + '\0'
        messages = [message]
    elif settings.get('tagstreammode', '').upper() == 'ON':
        address = settings.get('tagstreamaddress')
        form = settings.get('tagstreamcustomformat', '%k')
        messages = []
        for t in tags:
            epc, antenna, rssi = tag_fields(t)
            messages.append(form.replace('%k', epc).replace('%a', str(antenna)).replace('${SPEED}', '0.0')
                            .replace('${RSSI}', str(abs(rssi))) + '\r\n\0')
    else:
        return
    host, port = address.rsplit(':', 1)
    with socket.create_connection((host, int(port))) as s:
        for message in messages:
            s.sendall(message.encode())


def cids(link, tags, args):
    """Security locker: STX text ETX frames; answers CR with OK, then sends the tags as DA records."""
    if link.until(b'\x03') is None:
        return
    link.write(b'\x02OK\x03')
    time.sleep(args.delay)
    records = ''
    for t in tags:
        epc, antenna, _ = tag_fields(t)
        pairs = [epc[i:i + 2] for i in range(0, 16, 2)]
        records += ',' if records else ''
        records += '0000' + ''.join(reversed(pairs)) + '%02d' % antenna
    link.write(b'\x02DA' + records.encode() + b'\x03')
    link.drain()


def magellan(link, tags, args):
    """Magellan: answers the Actions command, then sends each tag as an Info,Reply line, in two TCP segments as a
    busy network may deliver it."""
    if link.until(b'\r\n') is None:
        return
    time.sleep(args.delay)
    for t in tags:
        link.write_split(('Info,Reply: SpecificID %s, Ant 1\n' % tag_fields(t)[0][:8]).encode())
    link.drain()


def rfu630(link, tags, args):
    """SICK RFU630: commands come on the first port and are not answered; tags go out on the second one."""
    if link.port == args.tcp[0]:
        link.drain()
        return
    time.sleep(args.delay)
    body = ','.join('%s,%d,%d' % (epc, 1 << (antenna - 1), rssi) for epc, antenna, rssi in map(tag_fields, tags))
    link.write(b'\x02' + body.encode() + b'\x03')
    link.drain()


def sr5000(link, tags, args):
    """KEYENCE SR-5000: answers KEYENCE with OK,KEYENCE, then sends each code CR-terminated."""
    if link.until(b'\r') is None:
        return
    link.write(b'OK,KEYENCE\r')
    time.sleep(args.delay)
    for t in tags:
        link.write(tag_fields(t)[0].encode() + b'\r')
        time.sleep(0.3)
    link.drain()


def v780(link, tags, args):
    """OMRON V780 (Modbus/TCP): answers the settings read and the power write, then pushes the tags."""
    transaction = 0
    while True:
        request = link.frame(timeout=None)
        if not request:
            return
        function = request[7]
        if function == 3:
            link.write(request[:4] + struct.pack('>H', 35) + request[6:8] + bytes([32]) + bytes(32))
        elif function == 16:
            link.write(request[:4] + struct.pack('>H', 6) + request[6:12])
            break
    time.sleep(args.delay)
    records = b''
    for epc, antenna, rssi in map(tag_fields, tags):
        code = bytes.fromhex(epc)
        words = len(code) // 2
        records += bytes(2) + bytes([words << 3, 0]) + code.ljust(62, b'\0') + struct.pack('<h', rssi)
    payload = bytes([0x64]) + bytes(3) + bytes([len(tags)]) + records
    link.write_split(struct.pack('>HHH', transaction, 0, len(payload) + 1) + b'\x01' + payload)
    link.drain()


# ---- serial readers ---------------------------------------------------------------------------------------------

def atid(link, tags, args):
    """Atid readers: "~xy..." commands each answered "~Xy..."; the tags come as "~eC" lines. A tag given as
    EPC:ANT:RSSI:DATA is a sensor tag: a user-bank read ("~ar") is answered with its DATA (6 words) in a "~eA" line."""
    def pusher():
        time.sleep(args.delay)
        for epc, antenna, rssi in map(tag_fields, tags):
            link.write(('~eC00%s,%04X\r\n' % (epc, rssi & 0xFFFF)).encode())
    while True:
        command = link.until(b'\r\n', timeout=None)
        if command is None:
            return
        command = command.decode()
        if not command.startswith('~') or len(command) < 3:
            continue
        reply = '~' + command[1].upper() + command[2:]
        if command.startswith('~rv'):
            reply = '~Rv000001'
            threading.Thread(target=pusher, daemon=True).start()
        elif command.startswith('~ra'):
            reply = '~Ra000050,300'
        link.write(reply.encode() + b'\r\n')
        if command.startswith('~ar'):
            for t in tags:
                if len(t.split(':')) > 3:
                    epc, antenna, rssi = tag_fields(t)
                    words = t.split(':')[3].ljust(24, '0')
                    rssi_le = struct.pack('<h', rssi * 10).hex().upper()
                    fields = ['00', '00', '3000' + epc, rssi_le, '00'] + [words[i:i + 4] for i in range(0, 24, 4)]
                    link.write(('~eA' + ','.join(fields) + '\r\n').encode())


def asi_frame(body):
    frame = b'\x02' + body + b'\x03'
    return frame + bytes([checksum(frame)]) + b'\r'


def asi(link, tags, args):
    """ASI4300 / ASI-KEYBOX: STX frames; every command gets a short OK reply, the first read (78, or the key box's
    71 .. C8 inventory start) the tags."""
    ids = [bytes(reversed(bytes.fromhex(tag_fields(t)[0][-16:]))) for t in tags]
    sent = False
    while True:
        request = link.frame(timeout=None)
        if not request:
            return
        reading = request[2:3] == b'\x78' or request[2:3] == b'\x71' and request[5:6] == b'\xC8'
        if reading and ids and not sent:
            time.sleep(args.delay)
            link.write(asi_frame(b'\x00\x30\x00\x00' + b''.join(ids)))
            sent = True
        else:
            link.write(asi_frame(b'\x00\x30\x00'))


def tr3(link, tags, args):
    """TAKAYA TR3: answers each setup command (4E); after the first, pushes each ID in a 64 frame."""
    sent = False
    while True:
        request = link.frame(timeout=None)
        if not request:
            return
        if request[2:3] != b'\x4e':
            continue
        link.write(asi_frame(b'\x00\x30\x00'))
        if sent:
            continue
        time.sleep(args.delay)
        for t in tags:
            link.write(asi_frame(b'\x00\x64\x08' + bytes(reversed(bytes.fromhex(tag_fields(t)[0][-16:])))))
            time.sleep(0.2)
        sent = True


def takaya(link, tags, args):
    """TAKAYA UTR: answers the ROM version query as a handheld, then pushes the tags in 6C frames. A tag given as
    EPC:ANT:RSSI:DATA is a sensor tag: each later command (a block read) is answered with its DATA in a 6C 0A frame."""
    if not link.frame(timeout=None):
        return
    body = bytes([0x00, 0x30, 0x05, 0x90, 0x30, 0x30, 0x30, 0x30, 0x31])
    link.write(asi_frame(body))
    time.sleep(args.delay)

    def report(kind, tag, block=b''):
        epc, antenna, rssi = tag_fields(tag)
        code = bytes.fromhex(epc)
        data = bytes([kind]) + struct.pack('>h', rssi * 10) + b'\x00' + bytes([len(code) + 2]) + bytes([len(code) // 2 << 3, 0]) + code
        if kind == 0x0A:
            data += bytes([len(block)]) + block
        link.write(asi_frame(bytes([antenna, 0x6C, len(data)]) + data))

    for t in tags:
        report(0x09, t)
        time.sleep(0.2)
    while link.frame(timeout=None):
        for t in tags:
            if len(t.split(':')) > 3:
                report(0x0A, t, bytes.fromhex(t.split(':')[3]))


def hum_frame(body):
    frame = bytes([0xA5, len(body)]) + body
    return frame + b'\x00\x00'


def hum1900(link, tags, args):
    """HUM1900: answers the 2C and 23 commands, then sends each tag in a 40 frame (length, EPC, antenna, RSSI)."""
    while True:
        request = link.frame(timeout=None)
        if not request:
            return
        if len(request) > 2 and request[2] == 0x2C:
            link.write(hum_frame(b'\x2C\xC1\x00\x00\x00\x00'))
        elif len(request) > 2 and request[2] == 0x23:
            link.write(hum_frame(b'\x23\xC1\x00\x00'))
            break
    time.sleep(args.delay)
    for epc, antenna, rssi in map(tag_fields, tags):
        code = bytes.fromhex(epc)
        link.write(hum_frame(b'\x00\x40' + bytes([0x07, len(code), 0x06]) + code + bytes([0x02, antenna, 0x04, rssi & 0xFF])))
        time.sleep(0.2)
    link.drain()


def baltech(link, tags, args):
    """BALTECH: answers the setup commands, and each poll with the next card's ID."""
    cards = [bytes.fromhex(tag_fields(t)[0]) for t in tags]
    while True:
        request = link.frame(timeout=None)
        if not request:
            return
        if request[:5] == b'\x0C\x00\x08\x03\x00':
            link.write(b'\x0C\x00\x00\x01\x00\x03')
        elif request[:3] == b'\x0C\x01\x01' and cards:
            card = cards.pop(0)
            link.write((b'\x0C\x00\x00' + bytes([len(card), 0]) + bytes(reversed(card))).ljust(12, b'\0'))
        else:
            link.write(b'\x0C\x00\x00\x00\x00\x00')


def mrfid_frame(kind, payload):
    return b'\x7F\x80' + kind + b'\x00\x00' + struct.pack('<H', len(payload)) + payload + b'\x00\x00'


def mrfid(link, tags, args):
    """NEC multi reader: 7F 80 frames; answers the system and RFI commands, each getid with the next tag,
    then a short NG answer (22 bytes or fewer, which the driver does not read as a tag)."""
    pending = list(tags)
    while True:
        while len(link.buffer) < 8 or len(link.buffer) < 8 + (struct.unpack('<H', link.buffer[6:8])[0] + 2 if link.buffer[6:8] != b'\0\0' else 0):
            data = link.read(None)
            if not data:
                return
            link.buffer += data
        size = struct.unpack('<H', link.buffer[6:8])[0]
        request, link.buffer = link.buffer[:8 + (size + 2 if size else 0)], link.buffer[8 + (size + 2 if size else 0):]
        kind, payload = request[2:4], request[8:8 + size]
        if kind == b'\x00\x70':
            continue
        if kind == b'\x00\x42':
            link.write(mrfid_frame(b'\x00\xC2', payload[:2] + b'\x01\x01'))
        elif b'getid' in payload:
            if pending:
                link.write(mrfid_frame(b'\x00\xC0', b'RFI getid mode=S result=OK id=' + tag_fields(pending.pop(0))[0].encode()))
            else:
                link.write(mrfid_frame(b'\x00\xC0', b'RFI getid result=NG'))
                time.sleep(0.5)
        elif kind == b'\x00\x40':
            link.write(mrfid_frame(b'\x00\xC0', b'RFI ' + payload.split(b' ')[1] + b' result=OK'))
        else:
            link.write(mrfid_frame(b'\x00\xC2', payload[:1] + b'\x00'))


def ur30(link, tags, args):
    """DENSO UR30: CR-terminated commands each echoed back, then RFUGI lines with the tags."""
    def pusher():
        time.sleep(args.delay + 1)
        for epc, antenna, rssi in map(tag_fields, tags):
            link.write(('RFUGI,%s,%04X\r' % (epc, rssi & 0xFFFF)).encode())
    threading.Thread(target=pusher, daemon=True).start()
    while True:
        command = link.until(b'\r', timeout=None)
        if command is None:
            return
        command = command.decode()
        link.write(('ID.1' if command == 'ID' else command).encode() + b'\r')


def cr310d(link, tags, args):
    """CR-310D sensor: pushes one data frame per value given (a TAG here is the frame's hex body)."""
    time.sleep(args.delay)
    for t in tags:
        body = bytes.fromhex(t)
        link.write(b'\x02\x00' + bytes([len(body)]) + body + b'\x03')
        time.sleep(0.3)
    link.drain()


# ---- Bluetooth LE readers (through the WinRT stand-in) ---------------------------------------------------------

def crc16(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = (crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1
    return crc & 0xFFFF


def ble_session(link, args):
    """A scan is answered with the advertisement (--name, --address) and closed; True once a device link opens."""
    request = link.until(b'\n')
    if request is None or request.strip() == b'SCAN':
        if request is not None:
            link.write(('%s,%s\n' % (args.name, args.address)).encode())
        return False
    return True


def bu01(link, tags, args):
    """BU01: frames BB type command length payload 7E crc; each inventory (22) is answered with the next tag,
    anything else with OK."""
    if not ble_session(link, args):
        return
    turn = 0
    while True:
        while len(link.buffer) < 5 or len(link.buffer) < 8 + struct.unpack('>H', link.buffer[3:5])[0]:
            data = link.read(None)
            if not data:
                return
            link.buffer += data
        size = 8 + struct.unpack('>H', link.buffer[3:5])[0]
        request, link.buffer = link.buffer[:size], link.buffer[size:]
        command = request[2]
        if command == 0x22 and tags:
            epc = bytes.fromhex(tag_fields(tags[turn % len(tags)])[0])
            turn += 1
            body = bytes([0x02, 0x22]) + struct.pack('>H', len(epc) + 6) + b'\xc8\x30' + epc + b'\x00\x00\x00\x00'
        else:
            body = bytes([0x01, command, 0x00, 0x01, 0x00])
        link.write(b'\xbb' + body + b'\x7e' + struct.pack('>H', crc16(body)))


def sr7(link, tags, args):
    """SR7: frames A5 5A length command .. 0D 0A; each tag-data request (E0) is answered with the tags (E1)."""
    if not ble_session(link, args):
        return
    while True:
        request = link.until(b'\r\n', timeout=None)
        if request is None:
            return
        if len(request) > 4 and request[4] == 0xE0:
            blocks = b''
            for epc, antenna, rssi in map(tag_fields, tags):
                code = bytes([len(bytes.fromhex(epc)) // 2 << 3, 0]) + bytes.fromhex(epc)
                blocks += bytes([len(code) + 2]) + code + struct.pack('>H', 65536 + rssi * 10)
            body = bytes([0xE1, 0x00, 0x00, len(tags)]) + blocks
            link.write(b'\xa5\x5a' + struct.pack('>H', len(body) + 6) + body + b'\x00\r\n')


PROTOCOLS = {'line': line, 'http': http, 'pcsc': pcsc, 'alien': alien, 'cids': cids, 'magellan': magellan,
             'rfu630': rfu630, 'sr5000': sr5000, 'v780': v780, 'atid': atid, 'asi': asi, 'tr3': tr3, 'takaya': takaya,
             'hum1900': hum1900, 'baltech': baltech, 'mrfid': mrfid, 'ur30': ur30, 'cr310d': cr310d, 'bu01': bu01, 'sr7': sr7}


def listen_tcp(port):
    """The listening socket, made before the stand-in says it is ready."""
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', port))
    server.listen()
    return server


def session(conn, port, handler, tags, args):
    link = Link(sock=conn)
    link.port = port
    try:
        handler(link, tags, args)
    except (OSError, ValueError):
        pass
    conn.close()
    if args.once:
        os._exit(0)


def serve_tcp(server, port, handler, tags, args):
    while True:
        conn, _ = server.accept()
        threading.Thread(target=session, args=(conn, port, handler, tags, args), daemon=True).start()


def dial_tcp(port, handler, tags, args):
    """A reader that connects to the PC: dials 127.0.0.1:PORT from its own address (--bind), again after each session."""
    while True:
        try:
            conn = socket.create_connection(('127.0.0.1', port), source_address=(args.bind, 0))
        except OSError:
            time.sleep(1)
            continue
        session(conn, port, handler, tags, args)
        time.sleep(1)


def open_com(name, args):
    """The pty and its COM link, made before the stand-in says it is ready."""
    master, slave = os.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    path = os.path.join(args.link_dir, name)
    if os.path.lexists(path):
        os.unlink(path)
    os.symlink(os.ttyname(slave), path)
    link = Link(fd=master)
    link.port, link.slave = name, slave
    return link


def serve_com(link, handler, tags, args):
    while True:
        try:
            handler(link, tags, args)
        except (OSError, ValueError):
            pass
        time.sleep(0.5)


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n\n')[0],
                                     epilog='protocols: ' + ', '.join(sorted(PROTOCOLS)))
    parser.add_argument('protocol', choices=sorted(PROTOCOLS))
    parser.add_argument('tags', nargs='*')
    parser.add_argument('--tcp', type=int, action='append', default=[], help='TCP port on 127.0.0.1 (repeatable)')
    parser.add_argument('--connect', type=int, action='append', default=[],
                        help='connect to this TCP port on 127.0.0.1 instead (a reader that dials the PC: HUM1900 over LAN)')
    parser.add_argument('--bind', default='127.0.0.1', help='--connect: the reader\'s own address, e.g. 127.0.0.2')
    parser.add_argument('--com', help='COM port name, e.g. COM7: a pty linked as that name in --link-dir')
    parser.add_argument('--link-dir', default='.', help='folder for the COM link (the program\'s working folder)')
    parser.add_argument('--eol', default='LF', choices=sorted(EOLS), help='line protocol: line end')
    parser.add_argument('--delay', type=float, default=1.0, help='seconds before the tags are sent')
    parser.add_argument('--repeat', type=float, default=0, help='line protocol: resend the tags every S seconds')
    parser.add_argument('--reader', default='ACS ACR122U PICC Interface 0', help='pcsc: the reader name')
    parser.add_argument('--name', default='B0123456789', help='Bluetooth LE: the advertised local name')
    parser.add_argument('--address', default='0A1B2C3D4E5F', help='Bluetooth LE: the device address (hex)')
    parser.add_argument('--trace', action='store_true', help='print the bytes each way on standard error')
    parser.add_argument('--once', action='store_true', help='exit when the first connection ends')
    args = parser.parse_intermixed_args()
    global TRACE
    TRACE = args.trace
    handler = PROTOCOLS[args.protocol]
    threads = [threading.Thread(target=serve_tcp, args=(listen_tcp(port), port, handler, args.tags, args), daemon=True)
               for port in args.tcp]
    threads += [threading.Thread(target=dial_tcp, args=(port, handler, args.tags, args), daemon=True) for port in args.connect]
    if args.com:
        threads.append(threading.Thread(target=serve_com, args=(open_com(args.com, args), handler, args.tags, args), daemon=True))
    for t in threads:
        t.start()
    print('ready', flush=True)
    for t in threads:
        t.join()


if __name__ == '__main__':
    main()

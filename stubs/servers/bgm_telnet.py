#!/usr/bin/env python3
"""Stand-in for the BGM module behind a VeldaNix network device: a telnet-like line server that takes a password and
then the flash_bgm commands, and writes the committed image to OUTPUT_FILE.

Usage: bgm_telnet.py PASSWORD OUTPUT_FILE [--host 127.0.0.1] [--port 23]
"""
import argparse
import binascii
import socket
import sys


def log(text):
    print(text, flush=True)


class Session:
    def __init__(self, conn, password, output):
        self.conn = conn
        self.password = password
        self.output = output
        self.logged_in = False
        self.image = bytearray()
        self.address = 0

    def send(self, text):
        self.conn.sendall(text.encode("ascii"))

    def handle(self, line):
        """Answers one line; returns False when the connection must be closed."""
        if not self.logged_in:
            if line == self.password:
                self.logged_in = True
                log("login accepted")
                self.send("> ")
            else:
                log("login refused")
                self.send("Password? ")
            return True

        if line == "flash_bgm<":
            self.image = bytearray()
            self.address = 0
            log("flash opened")
            self.send("OK\r\n> ")
        elif line.startswith("flash_bgm@"):
            try:
                self.address = int(line[len("flash_bgm@"):], 16)
            except ValueError:
                log("bad address: %s" % line)
                self.send("KO\r\n> ")
                return True
            log("address 0x%08X" % self.address)
            self.send("OK\r\n> ")
        elif line.startswith("flash_bgm:"):
            try:
                data = binascii.unhexlify(line[len("flash_bgm:"):])
            except (binascii.Error, ValueError):
                log("bad chunk: %s" % line)
                self.send("KO\r\n> ")
                return True
            end = self.address + len(data)
            if len(self.image) < end:
                self.image.extend(b"\xff" * (end - len(self.image)))
            self.image[self.address:end] = data
            log("chunk of %d bytes at 0x%08X" % (len(data), self.address))
            self.address = end
            self.send("OK\r\n> ")
        elif line == "flash_bgm>":
            with open(self.output, "wb") as f:
                f.write(self.image)
            log("image committed: %d bytes to %s" % (len(self.image), self.output))
            self.send("OK\r\n> ")
        elif line == "reset":
            log("reset")
            self.send("Resetting\r\n")
            return False
        elif line == "exit":
            log("exit")
            self.send("bye\r\n")
            return False
        else:
            log("unknown command: %s" % line)
            self.send("?\r\n> ")
        return True

    def run(self):
        self.send("Password? ")
        pending = b""
        while True:
            chunk = self.conn.recv(4096)
            if not chunk:
                log("client closed")
                return
            pending += chunk
            while b"\n" in pending:
                raw, pending = pending.split(b"\n", 1)
                line = raw.decode("ascii", "replace").strip("\r")
                if line == "" and self.logged_in:
                    continue
                if not self.handle(line):
                    return


def close_gracefully(conn):
    """Sends FIN and drains what the client still sends, so the last reply is not lost to a reset."""
    try:
        conn.shutdown(socket.SHUT_WR)
        conn.settimeout(1.0)
        while conn.recv(4096):
            pass
    except OSError:
        pass
    conn.close()


def main():
    parser = argparse.ArgumentParser(description="BGM telnet device stand-in")
    parser.add_argument("password")
    parser.add_argument("output")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=23)
    args = parser.parse_args()

    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((args.host, args.port))
    server.listen(1)
    log("listening on %s:%d" % (args.host, args.port))

    while True:
        conn, peer = server.accept()
        log("client connected from %s:%d" % peer)
        try:
            Session(conn, args.password, args.output).run()
        except OSError as e:
            log("connection error: %s" % e)
        finally:
            close_gracefully(conn)
            log("connection closed")


if __name__ == "__main__":
    sys.exit(main())

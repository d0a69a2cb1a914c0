#!/usr/bin/python3
"""Local SMTP stand-in for the mail server: STARTTLS required, every message lands in a Maildir.
Usage: smtp.py MAILDIR PORT CERT KEY"""
import os
import signal
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox

maildir, port, cert, key = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4]
for sub in ("tmp", "new", "cur"):  # Maildir() makes these only when maildir itself is new
    os.makedirs(os.path.join(maildir, sub), exist_ok=True)
ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
ctx.set_ciphers("DEFAULT:@SECLEVEL=0")  # Mono's TLS fails on the default level
ctx.load_cert_chain(cert, key)
server = Controller(Mailbox(maildir), hostname="127.0.0.1", port=port, tls_context=ctx, require_starttls=True)
server.start()
print("smtp stand-in on 127.0.0.1:%d, mail in %s" % (port, maildir), flush=True)
done = threading.Event()
signal.signal(signal.SIGTERM, lambda *a: done.set())
signal.signal(signal.SIGINT, lambda *a: done.set())
done.wait()
server.stop()

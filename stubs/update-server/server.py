#!/usr/bin/python3
"""Stand-in for the launcher's update server, on this machine: FTP on port 21 with the launcher's
two accounts (update/ and dev_update/) and HTTP on port 80 serving the folder that holds both.
It points the launcher's server names at 127.0.0.1 in the hosts file, then goes on in the
background once both ports listen. Run it with Debian's python3 (/usr/bin/python3), which has
pyftpdlib. The log goes to update-server.log in the temp folder."""
import functools
import http.server
import os
import sys
import tempfile
import threading

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

ROOT = os.path.dirname(os.path.abspath(__file__))
HOSTS_LINE = "127.0.0.1 slonice.endora.cz updates.example"

with open("/etc/hosts") as hosts:
    known = HOSTS_LINE in hosts.read().splitlines()
if not known:
    with open("/etc/hosts", "a") as hosts:
        hosts.write(HOSTS_LINE + "\n")

authorizer = DummyAuthorizer()
authorizer.add_user("<FTP_USER>", "<FTP_PASSWORD>", os.path.join(ROOT, "update"))
authorizer.add_user("<FTP_DEV_USER>", "<FTP_DEV_PASSWORD>", os.path.join(ROOT, "dev_update"))
FTPHandler.authorizer = authorizer
try:
    ftp = FTPServer(("127.0.0.1", 21), FTPHandler)
    web = http.server.ThreadingHTTPServer(
        ("127.0.0.1", 80), functools.partial(http.server.SimpleHTTPRequestHandler, directory=ROOT))
except OSError as error:
    print(f"update server: {error}; taken as already running")
    sys.exit(0)

if os.fork():
    print("update server: FTP on port 21, HTTP on port 80")
    sys.exit(0)
os.setsid()
log = os.open(os.path.join(tempfile.gettempdir(), "update-server.log"), os.O_WRONLY | os.O_CREAT | os.O_APPEND)
os.dup2(log, 1)
os.dup2(log, 2)
threading.Thread(target=web.serve_forever, daemon=True).start()
ftp.serve_forever()

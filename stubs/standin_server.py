#!/usr/bin/env python3
"""Stand-in server for the outside services Dynamic IP Update calls, on 127.0.0.1 only.

It stands in for:
  - the public "what is my IP" page (DynIPUpdate.CheckIPUrl): GET / answers
    "Current IP Address: A", A being the address given with --ip, or set later with
    GET /setip?ip=A, or else the caller's address;
  - a dynamic-DNS provider's update API in the DynDNS protocol: GET /nic/update?hostname=H&myip=A
    with HTTP basic authentication against the --account user:password:hostname entries,
    answering badauth, nohost, "nochg A" or "good A", and keeping each hostname's address;
  - DtDNS's update API: GET /api/autodns.cfm?id=H&pw=P&ip=A, the password in the query and no
    HTTP authentication, checked against the same accounts, answering "Host H now points to A."
    or an error line;
  - the licence server (License.LicenseServiceUrl, /license): refuses every request;
  - the purchase page (License.PurchaseUrl, /purchase): a plain page that takes no purchase.
It prints each request it answers.
"""
import argparse
import base64
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class StandIn(BaseHTTPRequestHandler):
    accounts = {}   # user -> (password, set of hostnames)
    addresses = {}  # hostname -> address last set
    public_ip = None

    def answer(self, status, text):
        body = text.encode("utf-8")
        self.send_response(status)
        if status == 401:
            self.send_header("WWW-Authenticate", 'Basic realm="DynDNS API Access"')
        self.send_header("Content-Type", "text/html" if text.startswith("<") else "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)
        print(f"{self.command} {self.path} -> {status} {text}", flush=True)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        if url.path == "/nic/update":
            # A request without credentials gets a challenge: clients send theirs only when asked.
            if not self.headers.get("Authorization", "").startswith("Basic "):
                self.answer(401, "badauth")
            else:
                self.answer(200, self.update(query))
        elif url.path == "/api/autodns.cfm":
            self.answer(200, self.autodns(query))
        elif url.path == "/setip":
            StandIn.public_ip = query.get("ip")
            self.answer(200, f"public address set to {StandIn.public_ip}")
        elif url.path.startswith("/license"):
            self.answer(403, "Licence request refused: this stand-in licence server issues no licences.")
        elif url.path.startswith("/purchase"):
            self.answer(200, "<html><body><h1>Dynamic IP Update</h1><p>Purchases are not taken here.</p></body></html>")
        elif url.path == "/":
            self.answer(200, f"<html><body>Current IP Address: {StandIn.public_ip or self.client_address[0]}</body></html>")
        else:
            self.answer(404, "not found")

    do_POST = do_GET

    def update(self, query):
        """One DynDNS update: the basic authentication, the hostname, then the address."""
        auth = self.headers["Authorization"]
        user, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
        account = StandIn.accounts.get(user)
        if account is None or account[0] != password:
            return "badauth"
        hostname = query.get("hostname", "")
        if hostname not in account[1]:
            return "nohost"
        address = query.get("myip") or self.client_address[0]
        if StandIn.addresses.get(hostname) == address:
            return f"nochg {address}"
        StandIn.addresses[hostname] = address
        return f"good {address}"

    def autodns(self, query):
        """One DtDNS update: the hostname (id) and its account's password (pw), then the address."""
        hostname = query.get("id", "")
        passwords = [password for password, hostnames in StandIn.accounts.values() if hostname in hostnames]
        if not passwords:
            return f"The hostname {hostname} was not found."
        if query.get("pw") not in passwords:
            return f"The password for {hostname} is incorrect."
        address = query.get("ip") or self.client_address[0]
        StandIn.addresses[hostname] = address
        return f"Host {hostname} now points to {address}."

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8245)
    parser.add_argument("--ip", help="the public address the IP page reports")
    parser.add_argument("--account", action="append", default=[], help="user:password:hostname")
    args = parser.parse_args()
    for entry in args.account:
        user, password, hostname = entry.split(":", 2)
        StandIn.accounts.setdefault(user, (password, set()))[1].add(hostname)
    StandIn.public_ip = args.ip
    server = ThreadingHTTPServer(("127.0.0.1", args.port), StandIn)
    print(f"stand-in listening on http://127.0.0.1:{args.port}/", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())

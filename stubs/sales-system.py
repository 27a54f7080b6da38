#!/usr/bin/env python3
# Stand-in for the sales system at https://sim.vendor.example/, which can't be had here: it records
# the confirmations the program posts to rest/integracaoTef/confirmacao?empresa=&venda= and prints
# them. Usage: python3 stubs/sales-system.py PORT
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        text = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8')
        if url.path != '/rest/integracaoTef/confirmacao':
            status = 404
        elif not (query.get('empresa', [''])[0] and query.get('venda', [''])[0]):
            status = 400
        else:
            fields = dict(line.split('=', 1) for line in text.splitlines() if '=' in line)
            fields = {k.strip(): v.strip() for k, v in fields.items()}
            print('confirmation recorded: empresa %s venda %s 009-000 = %s 012-000 = %s' % (
                query['empresa'][0], query['venda'][0], fields.get('009-000'), fields.get('012-000')), flush=True)
            status = 200
        self.send_response(status)
        self.send_header('Content-Length', '0')
        self.end_headers()


HTTPServer(('localhost', int(sys.argv[1])), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for the metrics web service (a server that can't be had here).

Answers the SOAP operation LogReport of namespace http://tempuri.org/ as
ModToaster.WebReference.MetricsService calls it, and appends every MetricsData row it receives to
RECORD_FILE, one JSON object a line.

    python3 metrics_service.py PORT RECORD_FILE
"""
import json
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

RESPONSE = (b'<?xml version="1.0" encoding="utf-8"?>'
            b'<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
            b'<LogReportResponse xmlns="http://tempuri.org/" /></soap:Body></soap:Envelope>')


def local(tag):
    return tag.rsplit('}', 1)[-1]


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if 'LogReport' not in self.headers.get('SOAPAction', ''):
            self.send_error(500, 'unknown operation')
            return
        rows = []
        for element in ET.fromstring(body).iter():
            # Rows sit in the diffgram; the schema describes them as xs:element, another name.
            if local(element.tag) == 'MetricsData':
                rows.append({local(child.tag): child.text for child in element})
        with open(self.server.record_file, 'a') as record:
            for row in rows:
                record.write(json.dumps(row) + '\n')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(RESPONSE)))
        self.end_headers()
        self.wfile.write(RESPONSE)


if __name__ == '__main__':
    server = HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    server.record_file = sys.argv[2]
    server.serve_forever()

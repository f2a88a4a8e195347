#!/usr/bin/env python3
"""Stand-in for the open-data portal's SQL endpoint (datastore_search_sql).

opendata.py PORT DATABASE serves on 127.0.0.1:PORT. GET <path>?sql=SELECT ... runs the SELECT with
psql on the PostgreSQL database DATABASE, where schema opendata holds the datasets as tables named by
their resource ids, and answers {"success": true, "result": {"records": [...]}} with one object a row,
or {"success": false, "error": {...}} when the SQL fails.
"""
import json
import os
import subprocess
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PORT, DATABASE = int(sys.argv[1]), sys.argv[2]
ENVIRONMENT = dict(os.environ, PGPASSWORD="psr", PGOPTIONS="-c search_path=opendata")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        sql = parse_qs(urlparse(self.path).query).get("sql", [""])[0]
        run = subprocess.run(
            ["psql", "-X", "-q", "-A", "-t", "-v", "ON_ERROR_STOP=1", "-h", "127.0.0.1", "-U", "psr", "-d", DATABASE,
             "-c", "select coalesce(json_agg(t), '[]') from (" + sql + ") t"],
            capture_output=True, text=True, env=ENVIRONMENT)
        if run.returncode == 0:
            answer = {"success": True, "result": {"sql": sql, "records": json.loads(run.stdout)}}
        else:
            answer = {"success": False, "error": {"__type": "Validation Error", "message": run.stderr.strip()}}
        body = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

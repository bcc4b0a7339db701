#!/usr/bin/env python3
"""Stand-in for the remote clocking web service, which can't be had here.

A small working replacement written from the program's own calls: it serves the clocks and job
summaries held in a JSON store, and writes what the program uploads back into that store, per
systemId. It listens on 127.0.0.1 only.

    python3 stubs/remote-clocking-service.py --port 8089 --token <token> --store <store.json>
"""
import argparse
import json
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

args = None


def load_store():
    with open(args.store, encoding="utf-8") as f:
        return json.load(f)


def save_system(system_id, **values):
    store = load_store()
    store.setdefault("systems", {}).setdefault(system_id, {}).update(values)
    with open(args.store, "w", encoding="utf-8") as f:
        json.dump(store, f, indent=2)


def parse_employee(line):
    fields = line.split(",")
    if len(fields) != 10:
        return None
    names = ["number", "firstName", "lastName", "active", "companyId", "employeeGroupId",
             "timeGroupId", "jobDescriptionId", "timeId", "systemId"]
    return dict(zip(names, fields))


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, code, message):
        self.reply(status, {"errorCode": code, "message": message})

    def handle_request(self, method):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if not (method == "POST" and url.path == "/session") \
                and self.headers.get("authorization") != args.token:
            return self.error(401, "UNAUTHORIZED", "Missing or invalid session token")
        body = None
        if method in ("POST", "PUT"):
            try:
                body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
            except ValueError:
                return self.error(400, "BAD_REQUEST", "The request body is not JSON")

        if method == "GET" and parts == ["clock"]:
            lo, hi = float(query["from"]), float(query["to"])
            return self.reply(200, {"clocks": [c for c in load_store().get("clocks", [])
                                               if lo <= c["timestamp"] <= hi]})
        if method == "GET" and parts == ["clock", "latest"]:
            since = datetime.strptime(query["since"], "%Y-%m-%dT%H:%M:%S.%fZ")
            since_ms = since.replace(tzinfo=timezone.utc).timestamp() * 1000
            return self.reply(200, {"clocks": [c for c in load_store().get("clocks", [])
                                               if c["systemId"] == query["systemId"]
                                               and c["timestamp"] > since_ms]})
        if method == "GET" and parts == ["clock", "job-summary"]:
            lo, hi = float(query["from"]), float(query["to"])
            return self.reply(200, {"jobs": [j for j in load_store().get("jobs", [])
                                             if j["systemId"] == query["systemId"]
                                             and lo <= j["startTimestamp"] <= hi]})
        if method == "POST" and parts == ["employee", "sync"]:
            employees, errors = [], []
            for line in body["employees"]:
                employee = parse_employee(line)
                if employee is None:
                    errors.append("Not ten fields: " + line)
                else:
                    employees.append(employee)
            for system_id in {e["systemId"] for e in employees}:
                save_system(system_id, employees=[e for e in employees if e["systemId"] == system_id])
            return self.reply(200, {"errors": errors})
        if method == "PUT" and len(parts) == 4 and parts[:2] == ["account", "payroll-system"] \
                and parts[3] == "name":
            save_system(parts[2], name=body["name"])
            return self.reply(200, {"ok": True})
        if method == "PUT" and len(parts) == 3 and parts[0] == "account" \
                and parts[1] in ("groups", "lookups", "standard-times"):
            if parts[1] == "groups":
                save_system(parts[2], employeeGroups=body["employeeGroups"],
                            timeGroups=body["timeGroups"], jobDescriptions=body["jobDescriptions"])
            elif parts[1] == "lookups":
                save_system(parts[2], lookups=body["lookups"])
            else:
                save_system(parts[2], standardTimes=body["lines"])
            return self.reply(200, {"ok": True})
        return self.error(404, "NOT_FOUND", "No such call: %s %s" % (method, url.path))

    def do_GET(self):
        self.handle_request("GET")

    def do_POST(self):
        self.handle_request("POST")

    def do_PUT(self):
        self.handle_request("PUT")


def main():
    global args
    parser = argparse.ArgumentParser(description="Stand-in for the remote clocking web service")
    parser.add_argument("--port", type=int, default=8089)
    parser.add_argument("--token", required=True)
    parser.add_argument("--store", required=True)
    args = parser.parse_args()
    HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
# Replacement of the loyalty JSON-RPC API for local runs (stdlib only).
# Answers POST /device/<publickey> (the core's public-key mode, `[kkm] api_url` = localhost:<port>, https=false):
# echoes the request id, builds results from what was sent, builds POSProfile from its settings and its clock,
# appends every request to the record file as one JSON line, and can be told to answer an error.
# Usage: python3 server.py [--port 8780] [--record requests.jsonl] [--settings profile.json (see DEFAULTS)]
#          [--control FILE] [--clock-offset MS]
# The control file is re-read on each request; "<code> [methods]" or "http500 [methods]" switches the answer,
# an empty or missing file means normal answers. Codes: -32800 unknown terminal, -32801 blocked, -32802 invalid signature.
import argparse, json, threading, time
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# POSProfile result keys as PosProfileResponseModel.Process reads them; a settings file overrides them, e.g.
# {"publicKey": "K", "driverId": "7", "withGui": true, "gui": {"id": "1", "secret": "S", "publicKey": "GK"},
#  "posMap": {"<PosExtId>": {"posId": "12", "publicKey": "K12"}}}; "ts" (server time, ms) is added per request.
DEFAULTS = {"posMap": {}, "withGui": False}
MESSAGES = {-32800: "Unknown terminal", -32801: "Terminal is blocked", -32802: "Invalid signature",
            -32601: "Method not found", -32602: "Invalid params", -32700: "Parse error"}
# list parameter of each batch method and the key that identifies an item in it
BATCHES = {"purchaseRegisterBatch": ("receipts", "id"), "priceUpdateBatch": ("items", "name"),
           "inventoryUpdateBatch": ("items", "price_ext_id"), "KPISetValues": ("kpis", "kpi_id")}

ap = argparse.ArgumentParser(description="loyalty JSON-RPC API replacement")
ap.add_argument("--port", type=int, default=8780)
ap.add_argument("--record", default="requests.jsonl")
ap.add_argument("--settings")
ap.add_argument("--control")
ap.add_argument("--clock-offset", type=int, default=0, help="ms added to the server time sent in POSProfile")
args = ap.parse_args()
lock = threading.Lock()


def settings():
	s = dict(DEFAULTS)
	if args.settings:
		with open(args.settings, encoding="utf-8") as f:
			s.update(json.load(f))
	return s


def error_setting():
	"""Returns (kind, methods): kind is None, "http500" or an int code; methods None means all."""
	spec = []
	if args.control:
		try:
			with open(args.control, encoding="utf-8") as f:
				spec = f.read().split()
		except FileNotFoundError:
			pass
	if not spec:
		return None, None
	return (spec[0] if spec[0] == "http500" else int(spec[0])), (set(spec[1].split(",")) if len(spec) > 1 else None)


def result_for(method, params, key):
	if method == "POSProfile":
		r = {k: v for k, v in settings().items() if v is not None}
		r["ts"] = int(time.time() * 1000) + args.clock_offset
		return r
	if method in BATCHES:
		name, idkey = BATCHES[method]
		items = params.get(name)
		if not isinstance(items, list):
			raise ValueError(name + " must be a list")
		return {"count": len(items), "ids": [i.get(idkey) for i in items if isinstance(i, dict)]}
	if method == "registerEvent":
		if not params.get("name"):
			raise ValueError("name is required")
		return {"name": params["name"], "ts": params.get("ts")}
	if method in ("priceCategoryReset", "price.inventoryReset"):
		return {"reset": method, "device": key}
	raise LookupError(method)


class Handler(BaseHTTPRequestHandler):
	protocol_version = "HTTP/1.1"

	def reply(self, code, body, ctype="application/json"):
		data = body.encode("utf-8")
		self.send_response(code)
		self.send_header("Content-Type", ctype)
		self.send_header("Content-Length", str(len(data)))
		self.end_headers()
		self.wfile.write(data)

	def do_POST(self):
		raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
		if not self.path.startswith("/device/"):
			return self.reply(404, "not found", "text/plain")
		key = self.path[len("/device/"):].split("?")[0]
		rec = {"time": datetime.now().isoformat(timespec="milliseconds"), "path": self.path}
		try:
			req = json.loads(raw.decode("utf-8"))
			rid, method, params = req.get("id"), req.get("method"), req.get("params") or {}
		except (ValueError, AttributeError):
			req, rid, method, params = None, None, None, raw.decode("utf-8", "replace")
		rec.update(id=rid, method=method, params=params)
		kind, methods = error_setting()
		if kind is not None and (methods is None or method in methods):
			rec["answer"] = kind
		if req is None:
			rec["answer"] = -32700
			resp = {"jsonrpc": "2.0", "id": None, "error": {"code": -32700, "message": MESSAGES[-32700], "data": params}}
		elif rec.get("answer") == "http500":
			resp = None
		elif "answer" in rec:
			resp = {"jsonrpc": "2.0", "id": rid, "error": {"code": kind, "message": MESSAGES.get(kind, "Server error"), "data": {"method": method}}}
		else:
			try:
				resp = {"jsonrpc": "2.0", "id": rid, "result": result_for(method, params, key)}
			except LookupError:
				resp = {"jsonrpc": "2.0", "id": rid, "error": {"code": -32601, "message": MESSAGES[-32601], "data": method}}
			except ValueError as e:
				resp = {"jsonrpc": "2.0", "id": rid, "error": {"code": -32602, "message": MESSAGES[-32602], "data": str(e)}}
			if "error" in resp:
				rec["answer"] = resp["error"]["code"]
		with lock, open(args.record, "a", encoding="utf-8") as f:
			f.write(json.dumps(rec, ensure_ascii=False) + "\n")
		if resp is None:
			return self.reply(500, "Internal Server Error", "text/plain")
		self.reply(200, json.dumps(resp, ensure_ascii=False))

	def log_message(self, fmt, *a):
		print("%s %s" % (self.address_string(), fmt % a), flush=True)


print("loyalty API replacement on http://localhost:%d/device/<publickey>, recording to %s" % (args.port, args.record), flush=True)
ThreadingHTTPServer(("localhost", args.port), Handler).serve_forever()

#!/usr/bin/env python3
# Stand-in for the image-generation server that ai/Stable1111 talks to: the six endpoints it calls,
# on 127.0.0.1 only. It keeps the chosen model, reports the running job's progress, and paints each
# image (base64 PNG of the requested size) from model, prompt, seed, steps and the init image.
# usage: server.py [port (default 7860, 0 = a free one)] [seconds per step (default 0.2)]
# Prints "listening on http://127.0.0.1:PORT" once it answers.
import base64, json, math, random, struct, sys, threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

MODELS = [{"title": n + ".safetensors [" + h + "]", "model_name": n, "hash": h, "sha256": h * 8,
	"filename": "/models/" + n + ".safetensors", "config": None}
	for n, h in (("standin_plain", "1a2b3c4d"), ("standin_vivid", "5e6f7a8b"), ("standin_dark", "9c0d1e2f"))]
model = MODELS[0]
stepTime = float(sys.argv[2]) if len(sys.argv) > 2 else 0.2
job = {"step": 0, "steps": 0, "started": 0.0, "no": 0}
busy = threading.Lock()

def pngEncode(w, h, rows):
	chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
	return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 2, 0, 0, 0))
		+ chunk(b"IDAT", zlib.compress(b"".join(b"\0" + r for r in rows))) + chunk(b"IEND", b""))

def pngDecode(data):
	"""8-bit non-interlaced grey/RGB/RGBA PNG -> (w, h, rows of RGB bytes)"""
	pos, idat = 8, b""
	while pos < len(data):
		n, t = struct.unpack(">I4s", data[pos:pos + 8])
		if t == b"IHDR": w, h, depth, ctype = struct.unpack(">IIBB", data[pos + 8:pos + 18])
		if t == b"IDAT": idat += data[pos + 8:pos + 8 + n]
		pos += 12 + n
	bpp = {0: 1, 2: 3, 4: 2, 6: 4}[ctype]
	raw, stride, prev, rows = zlib.decompress(idat), w * bpp, bytearray(w * bpp), []
	for y in range(h):
		f, line = raw[y * (stride + 1)], bytearray(raw[y * (stride + 1) + 1:(y + 1) * (stride + 1)])
		for i in range(stride):
			a, b, c = line[i - bpp] if i >= bpp else 0, prev[i], prev[i - bpp] if i >= bpp else 0
			p = a + b - c
			line[i] = (line[i] + (0, a, b, (a + b) // 2, a if abs(p - a) <= min(abs(p - b), abs(p - c)) else b if abs(p - b) <= abs(p - c) else c)[f]) & 255
		prev = line
		rows.append(bytes(v for x in range(w) for v in (line[x * bpp:x * bpp + 3] if bpp > 2 else line[x * bpp:x * bpp + 1] * 3)))
	return w, h, rows

def generate(req):
	"""Paints the image a band of rows per step; more steps leave less grain; init image blended in."""
	w, h, steps = int(req.get("width", 512)), int(req.get("height", 512)), max(1, int(req.get("steps", 20)))
	job.update(step=0, steps=steps, started=time.time(), no=job["no"] + 1)
	seed = int(req.get("seed", -1))
	if seed == -1: seed = random.randrange(1 << 32)
	rnd = random.Random(model["model_name"] + "|" + req.get("prompt", "") + "|" + str(seed))
	cols = [[rnd.random() for c in range(3)] for i in range(3)]
	waves = [(rnd.uniform(-.05, .05), rnd.uniform(-.05, .05), rnd.uniform(0, 6.3)) for i in range(3)]
	sx = [[(math.sin(fx * x), math.cos(fx * x)) for x in range(w)] for fx, fy, p in waves]
	sy = [[(math.sin(fy * y + p), math.cos(fy * y + p)) for y in range(h)] for fx, fy, p in waves]
	grain, strength = 80.0 / steps, float(req.get("denoising_strength", 1))
	init = pngDecode(base64.b64decode(req["init_images"][0])) if req.get("init_images") else None
	rows = []
	for s in range(steps):
		for y in range(len(rows), (s + 1) * h // steps):
			row = bytearray(w * 3)
			src = init[2][y * init[1] // h] if init else None
			for x in range(w):
				v = sum(a[x][0] * b[y][1] + a[x][1] * b[y][0] for a, b in zip(sx, sy))
				t, u = .5 + .5 * math.sin(v * 2), .5 + .5 * math.cos(v * 3)
				n = rnd.uniform(-grain, grain)
				for c in range(3):
					g = 255 * (cols[0][c] * t + cols[1][c] * (1 - t)) * (.5 + .5 * u) + cols[2][c] * 60 + n
					if src: g = src[x * init[0] // w * 3 + c] * (1 - strength) + g * strength
					row[x * 3 + c] = max(0, min(255, int(g)))
			rows.append(bytes(row))
		time.sleep(stepTime)
		job["step"] = s + 1
	png, info = pngEncode(w, h, rows), dict(req, seed=seed, sd_model_name=model["model_name"], init_images=None)
	job["step"] = 0
	return {"images": [base64.b64encode(png).decode()], "parameters": info, "info": json.dumps(info)}

class Handler(BaseHTTPRequestHandler):
	def reply(self, obj):
		body = json.dumps(obj).encode()
		self.send_response(200)
		self.send_header("Content-Type", "application/json")
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def do_GET(self):
		if self.path == "/sdapi/v1/sd-models": return self.reply(MODELS)
		if self.path == "/sdapi/v1/options": return self.reply({"sd_model_checkpoint": model["title"]})
		if self.path == "/sdapi/v1/progress":
			running, st = busy.locked(), job["step"]
			p = st / job["steps"] if running else 0
			eta = (time.time() - job["started"]) * (1 - p) / p if running and p > 0 else 0
			return self.reply({"progress": p, "eta_relative": eta, "current_image": None, "textinfo": None,
				"state": {"skipped": False, "interrupted": False, "job": "job" + str(job["no"]) if running else "",
					"job_count": int(running), "job_timestamp": time.strftime("%Y%m%d%H%M%S", time.localtime(job["started"])),
					"job_no": 0, "sampling_step": st if running else 0, "sampling_steps": job["steps"]}})
		self.send_error(404)

	def do_POST(self):
		global model
		req = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
		if self.path == "/sdapi/v1/options":
			name = req.get("sd_model_checkpoint")
			model = next((m for m in MODELS if name in (m["model_name"], m["title"])), model)
			return self.reply(None)
		if self.path in ("/sdapi/v1/txt2img", "/sdapi/v1/img2img"):
			with busy: res = generate(req)
			return self.reply(res)
		self.send_error(404)

	def log_message(self, *a):
		pass

server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 7860), Handler)
print("listening on http://127.0.0.1:%d" % server.server_address[1], flush=True)
server.serve_forever()

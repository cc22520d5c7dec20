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
		if f == 1:
			for i in range(bpp, stride): line[i] = (line[i] + line[i - bpp]) & 255
		elif f == 2: line = bytearray((a + b) & 255 for a, b in zip(line, prev))
		elif f > 2:
			for i in range(stride):
				a, b, c = line[i - bpp] if i >= bpp else 0, prev[i], prev[i - bpp] if i >= bpp else 0
				p = a + b - c
				line[i] = (line[i] + ((a + b) // 2 if f == 3 else a if abs(p - a) <= min(abs(p - b), abs(p - c)) else b if abs(p - b) <= abs(p - c) else c)) & 255
		prev, px = line, bytearray(line)
		if bpp == 4: del px[3::4]
		rows.append(bytes(px) if bpp == 3 or bpp == 4 else bytes(v for v in px[::bpp] for k in (0, 1, 2)))
	return w, h, rows

def generate(req):
	"""Paints the image a band of rows per step; more steps leave less grain; init image blended in."""
	w, h, steps = int(req.get("width", 512)), int(req.get("height", 512)), max(1, int(req.get("steps", 20)))
	job.update(step=0, steps=steps, started=time.time(), no=job["no"] + 1)
	seed = int(req.get("seed", -1))
	if seed == -1: seed = random.randrange(1 << 32)
	rnd = random.Random(model["model_name"] + "|" + req.get("prompt", "") + "|" + str(seed))
	cols = [[rnd.random() * 255 for c in range(3)] for i in range(3)]
	waves = [(rnd.uniform(-.05, .05), rnd.uniform(-.05, .05), rnd.uniform(0, 6.3)) for i in range(3)]
	# the pattern value v = sum of three waves sin(fx x + fy y + p), in -3..3; lut: its colour at v = i / 100 - 3
	lut = [int((cols[0][c] * t + cols[1][c] * (1 - t)) * (.5 + .5 * math.cos(v * 3)) + cols[2][c] / 4)
		for v in (i / 100 - 3 for i in range(601)) for t in [.5 + .5 * math.sin(v * 2)] for c in range(3)]
	colTab = [tuple(f(fx * x) for fx, fy, p in waves for f in (math.sin, math.cos)) for x in range(w)]
	clip, grain = bytes(256) + bytes(range(256)) + b"\xff" * 256, int(80 / steps)
	noise = [rnd.randint(-grain, grain) + 256 for i in range(w * 3 + 997)]
	strength = float(req.get("denoising_strength", 1))
	init = pngDecode(base64.b64decode(req["init_images"][0])) if req.get("init_images") else None
	xmap = [x * init[0] // w * 3 + c for x in range(w) for c in range(3)] if init else None
	rows = []
	for s in range(steps):
		for y in range(len(rows), (s + 1) * h // steps):
			b0, b1, b2, b3, b4, b5 = (f(fy * y + p) for fx, fy, p in waves for f in (math.cos, math.sin))
			idx = [int((a0 * b0 + a1 * b1 + a2 * b2 + a3 * b3 + a4 * b4 + a5 * b5) * 100 + 300.5) * 3 for a0, a1, a2, a3, a4, a5 in colTab]
			o = y * 331 % 997
			row = bytes(clip[lut[i + c] + noise[o + j + c]] for j, i in zip(range(0, 3 * w, 3), idx) for c in (0, 1, 2))
			if init:
				src = init[2][y * init[1] // h]
				row = bytes(int(src[i] * (1 - strength) + g * strength) for i, g in zip(xmap, row))
			rows.append(row)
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

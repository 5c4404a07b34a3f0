// Stand-in of the monitoring server for local runs (plain stand-in: it does not command real machines).
// socket.io 2 (Engine.IO v3) over HTTPS: prints every event the client sends, sends the JSON-RPC commands it is
// given to the client as socket.io "message" events (42["message","<json>"]), and saves files POSTed to any path
// ending in /mupload (multipart, field "binaryFile") into the uploads folder.
// Certificate: sh make.sh (self-signed cert.pem/key.pem for localhost; Mono trusts it after `cert-sync --user cert.pem`).
// Usage: node server.js [--port 8443] [--path /socket.io] [--uploads DIR] [--cert cert.pem] [--key key.pem]
//                       [--send '<json>'] [--send-file FILE] [--upload-status N (answer uploads with N, saving nothing)]
//   --send/--send-file (repeatable) go once, to the first client that connects; each stdin line is sent to all
//   connected clients (`tail -f cmds.txt | node server.js` feeds it from a file).
const fs = require('fs'), path = require('path'), https = require('https'), readline = require('readline');

const opt = { 'upload-status': '200', port: '8443', path: '/socket.io', uploads: 'uploads', cert: path.join(__dirname, 'cert.pem'), key: path.join(__dirname, 'key.pem') };
const pending = [];
const argv = process.argv.slice(2);
for (let i = 0; i < argv.length; i += 2) {
	const k = argv[i].replace(/^--/, ''), v = argv[i + 1];
	if (k === 'send') pending.push(v);
	else if (k === 'send-file') pending.push(fs.readFileSync(v, 'utf8').trim());
	else if (k in opt) opt[k] = v;
	else { console.error('unknown argument ' + argv[i]); process.exit(2); }
}
fs.mkdirSync(opt.uploads, { recursive: true });
const log = (...a) => console.log(new Date().toISOString(), ...a);

// Parts are split on the boundary; header lines may end in CRLF or bare LF (Mono writes Environment.NewLine).
function parseMultipart(body, boundary) {
	const delim = Buffer.from('--' + boundary), parts = [];
	let pos = body.indexOf(delim);
	while (pos >= 0) {
		let start = pos + delim.length;
		if (body.slice(start, start + 2).toString() === '--') break;
		const next = body.indexOf(delim, start);
		if (next < 0) break;
		if (body[start] === 13) start++;
		if (body[start] === 10) start++;
		let end = next;
		if (body[end - 1] === 10) end--;
		if (body[end - 1] === 13) end--;
		const seg = body.slice(start, end);
		const a = seg.indexOf('\r\n\r\n'), b = seg.indexOf('\n\n');
		const he = b >= 0 && (a < 0 || b < a) ? b : a, hl = he === b ? 2 : 4;
		const head = seg.slice(0, he).toString();
		const name = /name="([^"]*)"/.exec(head), file = /filename="([^"]*)"/.exec(head);
		parts.push({ name: name && name[1], filename: file && file[1], data: seg.slice(he + hl) });
		pos = next;
	}
	return parts;
}

function onRequest(req, res) {
	if (req.method !== 'POST' || !/\/mupload$/.test(req.url.split('?')[0])) {
		res.writeHead(404); res.end('not found'); return;
	}
	if (opt['upload-status'] !== '200') { log('upload refused', req.url, opt['upload-status']); res.writeHead(+opt['upload-status']); res.end('refused'); return; }
	const chunks = [];
	req.on('data', c => chunks.push(c));
	req.on('end', () => {
		const m = /boundary=("?)([^";]+)\1/.exec(req.headers['content-type'] || '');
		if (!m) { log('upload without multipart boundary', req.url); res.writeHead(400); res.end('multipart expected'); return; }
		const fields = {}, saved = [];
		for (const p of parseMultipart(Buffer.concat(chunks), m[2])) {
			if (p.filename == null) { fields[p.name] = p.data.toString(); continue; }
			const dest = path.join(opt.uploads, path.basename(p.filename) || 'upload.bin');
			fs.writeFileSync(dest, p.data);
			saved.push(`${p.name}=${dest} (${p.data.length} bytes)`);
		}
		log('upload', req.url, JSON.stringify(fields), saved.join(', ') || 'no file');
		res.writeHead(saved.length ? 200 : 400, { 'Content-Type': 'text/plain' });
		res.end(saved.length ? 'OK' : 'no file');
	});
}

const server = https.createServer({ cert: fs.readFileSync(opt.cert), key: fs.readFileSync(opt.key) }, onRequest);
const io = require('socket.io')(server, { path: opt.path, serveClient: false });

function send(sock, cmd) {
	log('send', sock.id, cmd);
	sock.send(cmd);
}

io.on('connection', sock => {
	log('connect', sock.id, sock.handshake.url);
	sock.use((packet, next) => { log('event', sock.id, JSON.stringify(packet[0]), ...packet.slice(1).map(x => typeof x === 'string' ? x : JSON.stringify(x))); next(); });
	sock.on('disconnect', reason => log('disconnect', sock.id, reason));
	while (pending.length) send(sock, pending.shift());
});

readline.createInterface({ input: process.stdin }).on('line', line => {
	line = line.trim();
	if (!line) return;
	const socks = Object.values(io.sockets.sockets);
	if (!socks.length) log('no client connected, dropped', line);
	socks.forEach(s => send(s, line));
});

server.listen(+opt.port, () => log(`listening https://localhost:${opt.port}${opt.path} uploads -> ${path.resolve(opt.uploads)}`));

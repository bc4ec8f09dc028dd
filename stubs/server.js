// Stand-in for the exam backend: the product's own Node.js server is not part of this repository.
// It reads the config.json that the launcher writes beside it, listens on server.host:server.port
// and answers every request with a small page built from the branding settings.
const fs = require('fs');
const http = require('http');
const path = require('path');

const config = JSON.parse(fs.readFileSync(path.join(__dirname, 'config.json'), 'utf8'));
const branding = config.branding;

const escape = (text) => String(text).replace(/[&<>"']/g, (c) => `&#${c.charCodeAt(0)};`);

const page = `<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>${escape(branding.login_page_title)}</title></head>
<body>
<h1>${escape(branding.login_page_title)}</h1>
<p>${escape(branding.welcome_message)}</p>
<p>${escape(branding.center_name)}</p>
</body>
</html>
`;

http.createServer((req, res) => {
    res.writeHead(200, { 'Content-Type': 'text/html; charset=utf-8' });
    res.end(page);
}).listen(config.server.port, config.server.host);

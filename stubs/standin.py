#!/usr/bin/env python3
"""Stand-in, not the real services: an HTTP proxy on 127.0.0.1 that the programs reach through
http_proxy and that answers, by the request's host, for the outside services the code calls:

- translate.google.com: the mobile page (POST /m), the language page (GET /m) and the JSON API
  (POST /translate_a/t, GET /translate_a/t, GET /translate_a/single). The translation engine is a
  plain stand-in: a small word list per language, unknown words kept as they are. A language code
  in the query that it does not know is answered with 400.
- languagetranslator.codeplex.com over https (CONNECT): the releases page and a release page, for
  the release given by --release. The stand-in makes its own certificate (written to --cert,
  and reused when that file is there).
- api.opensubtitles.org: the XML-RPC service at /xml-rpc (LogIn, SearchSubtitles, DownloadSubtitles,
  LogOut) over the folder given by --subtitles: its videos, matched by movie hash and size, and their
  subtitles beside them, named VIDEO.LANG.FORMAT with LANG the three-letter language ("movie.eng.srt").

Usage: python3 stubs/standin.py [--port N] [--release 1.5] [--cert FILE] [--page-without-translation]
                                [--api-without-json] [--subtitles FOLDER]
It prints "PORT <n>" once it listens.
"""
import argparse
import base64
import gzip
import html
import json
import os
import re
import secrets
import ssl
import struct
import subprocess
import tempfile
import urllib.parse
import xmlrpc.client
import xmlrpc.server
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# The word lists: each English word and its word in the other languages.
WORDS = {
    "fr": {"hello": "bonjour", "world": "monde", "good": "bon", "morning": "matin", "cat": "chat",
           "dog": "chien", "one": "un", "two": "deux", "thank": "merci", "house": "maison"},
    "de": {"hello": "hallo", "world": "welt", "good": "gut", "morning": "morgen", "cat": "katze",
           "dog": "hund", "one": "eins", "two": "zwei", "thank": "danke", "house": "haus"},
    "es": {"hello": "hola", "world": "mundo", "good": "bueno", "morning": "mañana", "cat": "gato",
           "dog": "perro", "one": "uno", "two": "dos", "thank": "gracias", "house": "casa"},
    "ru": {"hello": "привет", "world": "мир", "good": "хороший", "cat": "кошка", "dog": "собака"},
    "iw": {"hello": "שלום", "world": "עולם", "good": "טוב", "cat": "חתול", "dog": "כלב"},
}
NAMES = {"en": "English", "fr": "French", "de": "German", "es": "Spanish", "ru": "Russian",
         "iw": "Hebrew"}
LANGUAGES = set(NAMES) | {"auto"}
WORD = re.compile(r"[^\W\d_]+")


def vocabulary(lang):
    """Maps the words of lang to their English words."""
    if lang == "en":
        return {w: w for w in WORDS["fr"]}
    return {v: k for k, v in WORDS.get(lang, {}).items()}


def detect(text):
    if re.search("[\u0400-\u04ff]", text):
        return "ru"
    if re.search("[\u0590-\u05ff]", text):
        return "iw"
    words = [w.lower() for w in WORD.findall(text)]
    counts = {lang: sum(w in vocabulary(lang) for w in words) for lang in NAMES}
    return max(NAMES, key=lambda lang: counts[lang])


def translate(text, source, target):
    if not source or source == "auto":
        source = detect(text)
    if not target or source == target:
        return text
    to_english, from_english = vocabulary(source), WORDS.get(target, {})

    def word(m):
        w = m.group(0)
        english = to_english.get(w.lower())
        found = w if english is None else (english if target == "en" else from_english.get(english, w))
        if found is w:
            return w
        if w.isupper() and len(w) > 1:
            return found.upper()
        return found[0].upper() + found[1:] if w[0].isupper() else found
    return WORD.sub(word, text)


VIDEOS = ".avi .mkv .mp4 .rmvb .d2v .mpg .3gp .mov .swf .asf .wmv .mpeg .flv .m4v .ogm".split()
LANG3 = {"eng": "en", "fre": "fr", "ger": "de", "spa": "es", "ita": "it", "por": "pt", "dut": "nl",
         "rus": "ru", "heb": "he"}


def movie_hash(path):
    """The file's size plus the 64-bit little-endian sums of its first and last 64 KiB."""
    size = os.path.getsize(path)
    total = size
    with open(path, "rb") as f:
        for position in (0, max(0, size - 65536)):
            f.seek(position)
            chunk = f.read(65536)
            total += sum(v for (v,) in struct.iter_unpack("<Q", chunk[:len(chunk) // 8 * 8]))
    return "%016x" % (total & 0xFFFFFFFFFFFFFFFF)


class Subtitles:
    """The XML-RPC calls of the subtitle service, over the videos and subtitles of a folder."""

    def __init__(self, folder):
        self.folder = folder
        self.tokens = set()

    def LogIn(self, username, password, language, useragent):
        token = secrets.token_hex(13)
        self.tokens.add(token)
        return {"token": token, "status": "200 OK", "seconds": 0.0}

    def LogOut(self, token):
        self.tokens.discard(token)
        return {"status": "200 OK", "seconds": 0.0}

    def check(self, token):
        if token not in self.tokens:
            raise xmlrpc.client.Fault(401, "Unauthorized")

    def subtitles(self):
        names = sorted(os.listdir(self.folder)) if self.folder else []
        for video in (n for n in names if os.path.splitext(n)[1].lower() in VIDEOS):
            path = os.path.join(self.folder, video)
            base = os.path.splitext(video)[0]
            movie = {"MovieHash": movie_hash(path), "MovieByteSize": str(os.path.getsize(path)), "MovieReleaseName": base}
            for name in names:
                parts = name[len(base) + 1:].split(".")
                if name.startswith(base + ".") and len(parts) == 2 and parts[0] in LANG3:
                    yield {**movie, "IDSubtitleFile": name, "SubFileName": name,
                           "SubLanguageID": parts[0], "ISO639": LANG3[parts[0]], "SubFormat": parts[1]}

    def SearchSubtitles(self, token, movies):
        self.check(token)
        subtitles = list(self.subtitles())
        found = [s for m in movies for s in subtitles
                 if (s["MovieHash"], s["MovieByteSize"], s["SubLanguageID"]) == (m["moviehash"], str(m["moviebytesize"]), m["sublanguageid"])]
        return {"status": "200 OK", "data": found, "seconds": 0.01}

    def DownloadSubtitles(self, token, ids):
        self.check(token)
        known = {s["IDSubtitleFile"] for s in self.subtitles()}
        data = []
        for name in (i for i in ids if i in known):
            with open(os.path.join(self.folder, name), "rb") as f:
                data.append({"idsubtitlefile": name, "data": base64.b64encode(gzip.compress(f.read())).decode()})
        return {"status": "200 OK", "data": data, "seconds": 0.01}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel_host = None

    def log_message(self, *args):
        pass

    def do_CONNECT(self):
        self.tunnel_host = self.path.split(":")[0]
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(self.server.cert, self.server.key)
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.close_connection = False

    def do_GET(self):
        self.dispatch(None)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.dispatch(body.decode("utf-8"))

    def dispatch(self, body):
        url = urllib.parse.urlsplit(self.path)
        host = self.tunnel_host or url.hostname or self.headers.get("Host", "").split(":")[0]
        query = urllib.parse.parse_qs(url.query)
        if body is not None:
            query.update(urllib.parse.parse_qs(body, keep_blank_values=True))
        fields = {k: v[0] for k, v in query.items()}
        answer = getattr(self, host.replace(".", "_").replace("-", "_"), None)
        result = answer(url.path, fields, body) if answer else None
        if result is None:
            result = (404, "text/plain", "not found")
        status, kind, text = result
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        self.wfile.flush()

    def translate_google_com(self, path, fields, body):
        query = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        if any(code not in LANGUAGES for key in ("sl", "tl") for code in query.get(key, [])):
            return 400, "text/plain", "unknown language"
        if path == "/m" and body is not None:
            text = fields.get("q", "")
            done = html.escape(translate(text, fields.get("sl"), fields.get("tl"))).replace("\r\n", "<br>").replace("\n", "<br>")
            if self.server.page_without_translation:
                return 200, "text/html", '<html><body><div class="result-container">%s</div></body></html>\n' % done
            return 200, "text/html", ('<html><body><div class="o1"><a href="/m?q=%s">%s</a><a class="new">%s\n</div></body></html>\n'
                                      % (urllib.parse.quote(text), html.escape(text).replace("\n", " "), done))
        if path == "/m":
            options = "".join('<option value="%s">%s</option>' % (code, NAMES[code]) for code in sorted(NAMES))
            return 200, "text/html", ('<html><body><a class="new sls">\n<div><select name="sl"><option value="auto">Detect language</option>%s</select>'
                                      '<select name="tl">%s</select></div>\n<option value="pt">Portuguese</option></a></body></html>\n'
                                      % (options, options))
        if path in ("/translate_a/t", "/translate_a/single"):
            text = fields.get("q", fields.get("text", ""))
            source, target = fields.get("sl"), fields.get("tl")
            lines = [text] if path == "/translate_a/t" else [line for line in text.splitlines() if line.strip()]
            if self.server.api_without_json:
                return 200, "text/html", "<html><body>The service is busy.</body></html>\n"
            sentences = [{"trans": translate(line, source, target), "orig": line} for line in lines]
            return 200, "application/json", json.dumps({"sentences": sentences, "src": detect(text), "server_time": 1})
        return None

    def api_opensubtitles_org(self, path, fields, body):
        if path == "/xml-rpc" and body is not None:
            return 200, "text/xml", self.server.xmlrpc._marshaled_dispatch(body.encode("utf-8")).decode("utf-8")
        return None

    def languagetranslator_codeplex_com(self, path, fields, body):
        release = self.server.release
        if path == "/releases/":
            return 200, "text/html", ('<html><body><div id="maintitle2"><span class="slvalues2_3">Version%s</span></div>\n'
                                      '<div id="releases">\n<dl><dt><a name="r%s"></a><a href="/releases/view/%s">Release %s</a></dt></dl></div>\n</body></html>\n'
                                      % (release, release, release, release))
        if path == "/releases/view/" + release:
            return 200, "text/html", ('<html><body><div id="fileDownload%s">\n<span><a href="/downloads/translator-%s.zip">Translator %s</a></span></div></body></html>\n'
                                      % (release, release, release))
        return None


def make_certificate(cert):
    """Makes a self-signed certificate for the https host, once: a later start reuses it."""
    key = cert + ".key"
    if os.path.exists(cert) and os.path.exists(key):
        return key
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                    "-subj", "/CN=languagetranslator.codeplex.com", "-keyout", key, "-out", cert,
                    "-addext", "subjectAltName=DNS:languagetranslator.codeplex.com"],
                   check=True, capture_output=True)
    return key


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--release", default="1.5")
    parser.add_argument("--cert", default=os.path.join(tempfile.mkdtemp(), "standin.crt"))
    parser.add_argument("--page-without-translation", action="store_true")
    parser.add_argument("--api-without-json", action="store_true")
    parser.add_argument("--subtitles")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.release = args.release
    server.page_without_translation = args.page_without_translation
    server.api_without_json = args.api_without_json
    server.cert = args.cert
    server.xmlrpc = xmlrpc.server.SimpleXMLRPCDispatcher(allow_none=True)
    server.xmlrpc.register_instance(Subtitles(args.subtitles))
    server.key = make_certificate(args.cert)
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stand-in for the company's web service, for running and testing the program on this machine.

It answers the paths the program calls, in the same query form (/?/webservice/...&email=...):
  GET  /                                   200, the site's home page (internet check, Şifremi Unuttum)
  GET  /?/webservice/member/get/checkLastOrderByEmailAndPassword&email=&password=&computerId=
  GET  /?/webservice/member/get/validateComputerId&email=&computerId=
       The licence checks. This is not a licence server: it always refuses.
  POST /?/webservice/chatbot/post/status   records the posted system info for the e-mail
  POST /?/webservice/chatbot/post/consent  records consentGiven for the e-mail
  POST /?/webservice/chatbot/post/message  a stand-in for the assistant, within a message quota
  GET  /global-velnolix-e-defter-okuyucu-web/<name>   the XSLT files in stubs/xslt, 404 otherwise
The AI model behind the real chat service is not rebuilt.

Usage: python3 stubs/webservice.py [--port 8765] [--quota 20]
"""
import argparse
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

XSLT_FOLDER = os.path.join(os.path.dirname(os.path.abspath(__file__)), "xslt")
XSLT_PREFIX = "/global-velnolix-e-defter-okuyucu-web/"
TOKENS_PER_EMAIL = 10000

system_info = {}    # e-mail -> last posted systemInfo
consents = {}       # e-mail -> consentGiven
messages_sent = {}  # e-mail -> messages answered
tokens_used = {}    # e-mail -> words in questions and answers


def refuse_licence(route, query):
    email = query.get("email", [""])[0]
    if route.endswith("checkLastOrderByEmailAndPassword"):
        if not email or not query.get("password", [""])[0]:
            return {"status": "error", "message": "E-posta ve şifre boş bırakılamaz."}
        return {"status": "error", "message": f"{email} için lisans doğrulanmadı: bu test sunucusu hiçbir lisansı onaylamaz."}
    if not email:
        return {"status": "error", "message": "E-posta boş bırakılamaz."}
    return {"status": "error", "message": f"{email} için bilgisayar kimliği doğrulanmadı: bu test sunucusu hiçbir lisansı onaylamaz."}


def answer(message, info):
    return (f"Sorunuzu aldım: \"{message}\"\n"
            f"Gönderdiğiniz sistem bilgilerine göre:\n"
            f"• Java: {info.get('javaStatus', 'bilinmiyor')}\n"
            f"• AKİS: {info.get('akisStatus', 'bilinmiyor')}\n"
            f"• .jnlp: {info.get('jnlpStatus', 'bilinmiyor')}")


class Handler(BaseHTTPRequestHandler):
    quota = 20

    def send(self, code, body, content_type="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else json.dumps(body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        parts = urlsplit(self.path)
        route, _, rest = parts.query.partition("&")
        return parts.path, route, parse_qs(rest, keep_blank_values=True)

    def do_GET(self):
        path, route, query = self.route()
        if path.startswith(XSLT_PREFIX):
            name = path[len(XSLT_PREFIX):]
            file = os.path.join(XSLT_FOLDER, name)
            if name and os.path.basename(name) == name and os.path.isfile(file):
                with open(file, "rb") as f:
                    return self.send(200, f.read(), "application/xml; charset=utf-8")
            return self.send(404, {"error": f"{name} bulunamadı"})
        if path != "/":
            return self.send(404, {"error": "Sayfa bulunamadı"})
        if route.startswith("/webservice/member/get/"):
            return self.send(200, refuse_licence(route, query))
        if route:
            return self.send(404, {"error": "Bilinmeyen servis"})
        self.send(200, "<html><body>Test sunucusu</body></html>".encode("utf-8"), "text/html; charset=utf-8")

    def do_POST(self):
        _, route, _ = self.route()
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            return self.send(400, {"status": "error", "message": "Geçersiz JSON"})
        email = body.get("email") if isinstance(body, dict) else None
        if route not in ("/webservice/chatbot/post/status", "/webservice/chatbot/post/consent", "/webservice/chatbot/post/message"):
            return self.send(404, {"error": "Bilinmeyen servis"})
        if not email:
            return self.send(400, {"status": "error", "message": "E-posta eksik"})
        if route.endswith("/status"):
            system_info[email] = body.get("systemInfo") or {}
            return self.send(200, {"status": "success"})
        if route.endswith("/consent"):
            consents[email] = bool(body.get("consentGiven"))
            return self.send(200, {"status": "success"})
        if messages_sent.get(email, 0) >= self.quota:
            return self.send(429, {"error": f"Mesaj kotanız doldu ({self.quota} mesaj)."})
        message = str(body.get("message", ""))
        info = body.get("systemInfo") or system_info.get(email, {})
        response = answer(message, info)
        messages_sent[email] = messages_sent.get(email, 0) + 1
        tokens_used[email] = tokens_used.get(email, 0) + len(message.split()) + len(response.split())
        self.send(200, {"status": "success", "data": {
            "response": response,
            "remaining_messages": self.quota - messages_sent[email],
            "remaining_tokens": max(TOKENS_PER_EMAIL - tokens_used[email], 0)}})


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--quota", type=int, default=20, help="messages each e-mail may send")
    args = parser.parse_args()
    Handler.quota = args.quota
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()

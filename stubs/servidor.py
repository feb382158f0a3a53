#!/usr/bin/env python3
"""Stand-in for the support server: the schedule from horario.json, and the support requests, kept
in memory. POST /pedido/{id} sets estado, sin_recargo or aviso_cliente, as the support staff do.
Usage: servidor.py [puerto] (8765 by default); it listens on 127.0.0.1."""
import datetime, json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HORARIO = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "horario.json"), encoding="utf-8"))
pedidos = {}


class Manejador(BaseHTTPRequestHandler):
    def responder(self, dato, codigo=200):
        cuerpo = json.dumps(dato).encode()
        self.send_response(codigo)
        self.send_header("Content-Length", str(len(cuerpo)))
        self.end_headers()
        self.wfile.write(cuerpo)

    def pedido(self):
        return pedidos.get(self.path[8:]) if self.path.startswith("/pedido/") else None

    def do_GET(self):
        if self.path == "/horario":
            r = {k: v for k, v in HORARIO.items() if k not in ("abre", "cierra")}
            r["abierto"] = HORARIO["abre"] <= datetime.datetime.now().hour < HORARIO["cierra"]
            r["total"] = sum(p["estado"] in ("nuevo", "pendiente") for p in pedidos.values())
            self.responder(r)
        elif self.pedido():
            self.responder(self.pedido())
        else:
            self.responder({}, 404)

    def do_POST(self):
        dato, p = json.loads(self.rfile.read(int(self.headers["Content-Length"] or 0)) or "{}"), self.pedido()
        if self.path == "/pedido":
            pedidos[str(len(pedidos) + 1)] = {"estado": "nuevo", "sin_recargo": False, "aviso_cliente": None}
            self.responder({"id": len(pedidos)})
        elif p:
            p.update((k, v) for k, v in dato.items() if k in p)
            self.responder(p)
        else:
            self.responder({}, 404)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Manejador).serve_forever()

#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for this service only.

It speaks TDS 7.4 on loopback (SQL login, any user and password, no TLS) and hands the SQL
that the service sends to SQLite (Python's standard sqlite3), translating the T-SQL shapes
that Entity Framework 6 and the schema script send. Every statement is logged with its
translation; a statement it cannot serve is answered with a SQL Server error.
Stored procedures made by CREATE PROCEDURE are kept in the database and run with their own
T-SQL body.

  server.py --port 14330 --data db.sqlite [--database PexipApi]   serve TDS
  server.py --data db.sqlite --run file.sql                       run a T-SQL file (as sqlcmd -i)
"""
import argparse
import datetime
import re
import socket
import sqlite3
import struct
import sys
import threading
import uuid

GUID_RE = re.compile(r"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$")
TOKEN_RE = re.compile(r"""(?P<ws>\s+)|(?P<comment>--[^\n]*|/\*.*?\*/)|(?P<str>N?'(?:[^']|'')*')|(?P<br>\[[^\]]*\])
    |(?P<var>@@?\w+)|(?P<num>\d+(?:\.\d+)?)|(?P<word>[A-Za-z_#][\w#$]*)|(?P<op><>|<=|>=|!=|[^\s\w])""", re.X | re.S)
STATEMENT_STARTS = {"SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "CREATE", "EXEC", "EXECUTE"}
SQL_TYPES = {"int", "bigint", "bit", "nvarchar", "varchar", "uniqueidentifier", "datetime", "datetime2", "float"}
TABLE_HINTS = {"ROWLOCK", "NOLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "PAGLOCK", "TABLOCK"}
CURCMD = {"SELECT": 0xC1, "INSERT": 0xC3, "DELETE": 0xC4, "UPDATE": 0xC5}
INFORMATION_SCHEMA_TABLES = "(SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')"
DATABASE_NAME = "PexipApi"
log_lock = threading.Lock()


def log(text):
    with log_lock:
        print(text, flush=True)


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


# Values read back from columns, tagged with the SQL Server type they are declared with.
class GuidValue(str): pass
class DateTimeValue(str): pass
class BitValue(int): pass
class IntValue(int): pass


sqlite3.register_converter("uniqueidentifier", lambda b: GuidValue(b.decode().upper()))
sqlite3.register_converter("datetime", lambda b: DateTimeValue(b.decode()))
sqlite3.register_converter("bit", lambda b: BitValue(int(b)))
sqlite3.register_converter("int", lambda b: IntValue(int(b)))
sqlite3.register_converter("nvarchar", lambda b: b.decode())


def format_datetime(value):
    return value.strftime("%Y-%m-%d %H:%M:%S.%f") + "0"


def parse_datetime(text):
    return datetime.datetime.strptime(text[:26], "%Y-%m-%d %H:%M:%S.%f")


def store_value(value):
    """A parameter or literal as SQLite stores it: GUIDs as uppercase text, datetimes as ISO text, bits as 0/1."""
    if isinstance(value, uuid.UUID):
        return str(value).upper()
    if isinstance(value, datetime.datetime):
        return format_datetime(value)
    if isinstance(value, bool):
        return int(value)
    return value


def open_database(path):
    conn = sqlite3.connect(path, detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None,
                           check_same_thread=False, timeout=30)
    conn.execute("PRAGMA journal_mode=WAL")
    conn.execute("PRAGMA foreign_keys=ON")
    conn.create_function("getdate", 0, lambda: format_datetime(datetime.datetime.now()))
    conn.create_function("serverproperty", 1, lambda name: 3 if str(name).lower() == "engineedition" else None)
    conn.create_function("db_id", 1, lambda name: {"master": 1, DATABASE_NAME.lower(): 5}.get(str(name).lower()))
    conn.execute("CREATE TABLE IF NOT EXISTS __standin_procedures (name TEXT PRIMARY KEY, params TEXT, body TEXT)")
    return conn


def tokenize(sql):
    tokens = []
    for m in TOKEN_RE.finditer(sql):
        if m.lastgroup not in ("ws", "comment"):
            tokens.append((m.lastgroup, m.group()))
    return tokens


def upper(token):
    return token[1].upper() if token[0] == "word" else None


def join(tokens):
    out = ""
    for kind, text in tokens:
        if out and not out.endswith(("(", ".")) and text not in (".", ",", ")"):
            out += " "
        out += text
    return out


def split_statements(tokens):
    """Splits a batch (no semicolons needed) at top-level statement keywords."""
    statements, current, depth = [], [], 0
    for i, tok in enumerate(tokens):
        word = upper(tok)
        if tok[1] == ";" and depth == 0:
            if current:
                statements.append(current)
            current = []
            continue
        if depth == 0 and word in STATEMENT_STARTS and current:
            first = upper(current[0])
            previous = upper(current[-1])
            keep = (previous in ("UNION", "ALL", "EXCEPT", "INTERSECT", "ELSE", "THEN")
                    or first == "IF"
                    or (word == "SET" and first == "UPDATE" and not any(upper(t) == "SET" for t in current))
                    or (word == "SELECT" and first == "INSERT" and not any(upper(t) == "VALUES" for t in current))
                    or (first == "CREATE" and any(upper(t) == "PROCEDURE" for t in current)))
            if not keep:
                statements.append(current)
                current = []
        if tok[1] == "(":
            depth += 1
        elif tok[1] == ")":
            depth -= 1
        current.append(tok)
    if current:
        statements.append(current)
    return statements


def translate(tokens, rowcount):
    """Translates one T-SQL statement to SQLite; returns (sql, list of parameter names in order)."""
    out, names, limits, depth, i = [], [], {}, 0, 0
    first = upper(tokens[0]) if tokens else None
    create_table = first == "CREATE" and len(tokens) > 1 and upper(tokens[1]) == "TABLE"
    identity_table = create_table and any(upper(t) == "IDENTITY" for t in tokens)
    while i < len(tokens):
        kind, text = tokens[i]
        word = upper(tokens[i])
        nxt = tokens[i + 1] if i + 1 < len(tokens) else ("", "")
        if text.lower() in ("[dbo]", "dbo") and nxt[1] == ".":
            i += 2
            continue
        if kind == "str":
            literal = text[1:] if text[0] in "nN" else text
            if GUID_RE.match(literal[1:-1]):
                literal = literal.upper()
            out.append(("str", literal))
        elif text == "+" and ((out and out[-1][0] == "str") or nxt[0] == "str"):
            out.append(("op", "||"))  # string + string concatenates
        elif kind == "var":
            if text.upper() == "@@ROWCOUNT":
                out.append(("num", str(rowcount)))
            else:
                names.append(text.lower())
                out.append(("op", "?"))
        elif word == "TOP":
            if nxt[1] == "(":
                count, i = tokens[i + 2][1], i + 4
            else:
                count, i = nxt[1], i + 2
            limits[depth] = count
            continue
        elif word == "SCOPE_IDENTITY" and nxt[1] == "(":
            out.append(("word", "last_insert_rowid"))
        elif word == "ISNULL" and nxt[1] == "(":
            out.append(("word", "ifnull"))
        elif word == "INFORMATION_SCHEMA" and nxt[1] == "." and upper(tokens[i + 2]) == "TABLES":
            out.append(("word", INFORMATION_SCHEMA_TABLES))
            i += 3
            continue
        elif word == "WITH" and nxt[1] == "(" and upper(tokens[i + 2]) in TABLE_HINTS:
            while tokens[i][1] != ")":
                i += 1
            i += 1
            continue
        elif word == "CAST" and nxt[1] == "(":
            # CAST(x AS type): SQLite picks affinity by substring, so only INTEGER and TEXT go through.
            j, level = i + 2, 1
            while level > 1 or upper(tokens[j]) != "AS":
                level += {"(": 1, ")": -1}.get(tokens[j][1], 0)
                j += 1
            k = j + 1
            while tokens[k][1] != ")" or level > 1:
                level += {"(": 1, ")": -1}.get(tokens[k][1], 0)
                k += 1
            target = "INTEGER" if tokens[j + 1][1].strip("[]").lower() in ("int", "bit", "bigint") else "TEXT"
            inner, _ = translate(tokens[i + 2:j], rowcount)
            names.extend(_)
            out.append(("word", "CAST(" + inner + " AS " + target + ")"))
            i = k + 1
            continue
        elif create_table and kind == "br" and text[1:-1].lower() in SQL_TYPES:
            if identity_table and text.lower() == "[int]" and upper(nxt) == "NOT" and upper(tokens[i + 3]) == "IDENTITY":
                out.append(("word", "INTEGER PRIMARY KEY AUTOINCREMENT"))
                i += 4
                continue
            out.append(("word", text[1:-1]))
            if nxt[1] == "(" and tokens[i + 2][1].lower() == "max":
                i += 4
                continue
        elif identity_table and word == "CONSTRAINT" and upper(tokens[i + 2]) == "PRIMARY":
            while tokens[i][1] != ")":
                i += 1
            if out and out[-1][1] == ",":
                out.pop()
        elif text == "(":
            depth += 1
            out.append(tokens[i])
        elif text == ")":
            if depth in limits:
                out.append(("word", "LIMIT " + limits.pop(depth)))
            depth -= 1
            out.append(tokens[i])
        else:
            out.append(tokens[i])
        i += 1
    if 0 in limits:
        out.append(("word", "LIMIT " + limits.pop(0)))
    if first == "INSERT" and upper(out[1]) != "INTO":
        out.insert(1, ("word", "INTO"))
    if first == "DELETE" and upper(out[1]) != "FROM":
        out.insert(1, ("word", "FROM"))
    if first == "CREATE" and upper(out[1]) in ("INDEX", "UNIQUE"):
        # SQLite index names are per database, SQL Server's per table: prefix the table.
        at = 2 if upper(out[1]) == "INDEX" else 3
        table = out[at + 2][1].strip("[]")
        out[at] = ("br", "[" + table + "." + out[at][1].strip("[]") + "]")
    return join(out), names


class Result:
    def __init__(self, command, columns=None, rows=None, count=0):
        self.command, self.columns, self.rows, self.count = command, columns, rows, count


class Session:
    """One client connection: its SQLite connection, transaction and local variables."""

    def __init__(self, path):
        self.db = open_database(path)

    def in_transaction(self):
        return self.db.in_transaction

    def execute_batch(self, sql, params=None):
        """Runs a T-SQL batch; params maps lowercase names ('@x') to values. Returns Results."""
        variables = dict(params or {})
        results = []
        for statement in split_statements(tokenize(sql)):
            results.extend(self.execute_statement(statement, variables, results))
        return results

    def run(self, tokens, variables, rowcount):
        sql, names = translate(tokens, rowcount)
        log("  T-SQL : " + join(tokens) + "\n  SQLite: " + sql)
        for name in names:
            if name not in variables:
                raise SqlError(137, "Must declare the scalar variable \"%s\"." % name)
        try:
            return self.db.execute(sql, [store_value(variables[n]) for n in names])
        except sqlite3.Error as e:
            raise sql_error(e)

    def execute_statement(self, tokens, variables, previous):
        first = upper(tokens[0])
        rowcount = previous[-1].count if previous else 0
        if first == "DECLARE":
            variables[tokens[1][1].lower()] = None
            return []
        if first == "SET" and tokens[1][0] == "var":
            cursor = self.run([("word", "SELECT")] + tokens[3:], variables, rowcount)
            row = cursor.fetchone()
            variables[tokens[1][1].lower()] = row[0] if row else None
            return []
        if first == "IF":
            depth, at_else = 0, None
            for i, tok in enumerate(tokens):
                depth += {"(": 1, ")": -1}.get(tok[1], 0)
                if depth == 0 and upper(tok) == "ELSE":
                    at_else = i
            end_cond = next(i for i, t in enumerate(tokens) if i > 0 and upper(t) in STATEMENT_STARTS)
            condition = tokens[1:end_cond]
            cond = [("word", "SELECT CASE WHEN")] + condition + [("word", "THEN 1 ELSE 0 END")]
            if self.run(cond, variables, rowcount).fetchone()[0]:
                branch = tokens[end_cond:at_else]
            else:
                branch = tokens[at_else + 1:] if at_else else []
            return self.execute_statement(branch, variables, previous) if branch else []
        if first == "CREATE" and upper(tokens[1]) in ("PROCEDURE", "PROC"):
            return self.create_procedure(tokens)
        if first in ("EXEC", "EXECUTE"):
            tokens = tokens[1:]
            first = upper(tokens[0])
        if first in ("SELECT", "INSERT", "UPDATE", "DELETE", "CREATE"):
            cursor = self.run(tokens, variables, rowcount)
            if cursor.description:
                rows = cursor.fetchall()
                return [Result("SELECT", [d[0] for d in cursor.description], rows, len(rows))]
            return [Result(first, count=max(cursor.rowcount, 0))]
        name = tokens[0][1].strip("[]")
        proc = self.db.execute("SELECT params, body FROM __standin_procedures WHERE lower(name) = lower(?)", (name,)).fetchone()
        if proc is None:
            raise SqlError(2812, "Could not find stored procedure '%s'." % name)
        args = [t for t in tokens[1:] if t[1] != ","]
        local = {}
        for param, arg in zip(proc[0].split(), args):
            local[param] = variables.get(arg[1].lower()) if arg[0] == "var" else arg[1].strip("'")
        log("  procedure %s %r" % (name, local))
        return self.execute_batch(proc[1], local)

    def create_procedure(self, tokens):
        name = next(t[1].strip("[]") for t in tokens[2:] if t[1] != "." and t[1].lower() not in ("[dbo]", "dbo"))
        at = next(i for i, t in enumerate(tokens) if upper(t) == "AS")
        params = " ".join(t[1].lower() for t in tokens[:at] if t[0] == "var")
        body = tokens[at + 1:]
        if body and upper(body[0]) == "BEGIN" and upper(body[-1]) == "END":
            body = body[1:-1]
        self.db.execute("INSERT OR REPLACE INTO __standin_procedures VALUES (?, ?, ?)", (name, params, join(body)))
        log("  procedure %s (%s) stored" % (name, params))
        return []


def sql_error(e):
    text = str(e)
    if text.startswith("no such table"):
        return SqlError(208, "Invalid object name '%s'." % text.split(": ", 1)[1])
    if text.startswith("UNIQUE constraint"):
        return SqlError(2601, "Cannot insert duplicate key row. " + text)
    if text.startswith("NOT NULL constraint"):
        return SqlError(515, "Cannot insert the value NULL. " + text)
    if text.startswith("FOREIGN KEY constraint"):
        return SqlError(547, "The statement conflicted with a FOREIGN KEY constraint. " + text)
    return SqlError(102, "Incorrect syntax: " + text)


# ---------------------------------------------------------------- TDS encoding

def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(token, status, command="SELECT", count=0):
    if count:
        status |= 0x10
    return struct.pack("<BHHQ", token, status, CURCMD.get(command, 0xC1), count)


def env_change(kind, new, old=b""):
    body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


def env_text(kind, new, old):
    body = bytes([kind]) + b_varchar(new) + b_varchar(old)
    return b"\xE3" + struct.pack("<H", len(body)) + body


def error_token(number, message):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("standin") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def column_type(rows, index):
    for row in rows:
        value = row[index]
        if value is not None:
            return type(value)
    return str


def encode_result(result):
    """COLMETADATA and ROW tokens for a result set."""
    types = [column_type(result.rows, i) for i in range(len(result.columns))]
    meta = b"\x81" + struct.pack("<H", len(types))
    for name, kind in zip(result.columns, types):
        meta += struct.pack("<IH", 0, 0x0009)
        if kind is GuidValue:
            meta += b"\x24\x10"
        elif kind is DateTimeValue:
            meta += b"\x2A\x07"
        elif kind is BitValue:
            meta += b"\x68\x01"
        elif kind in (int, IntValue):
            meta += b"\x26\x04"
        elif kind is float:
            meta += b"\x6D\x08"
        else:
            meta += b"\xE7" + struct.pack("<H", 8000) + COLLATION
        meta += b_varchar(str(name))
    out = bytearray(meta)
    for row in result.rows:
        out += b"\xD1"
        for value, kind in zip(row, types):
            if kind is GuidValue:
                out += b"\x00" if value is None else b"\x10" + uuid.UUID(value).bytes_le
            elif kind is DateTimeValue:
                if value is None:
                    out += b"\x00"
                else:
                    moment = parse_datetime(value)
                    day = moment.date().toordinal() - 1
                    ticks = ((moment.hour * 60 + moment.minute) * 60 + moment.second) * 10**7 + moment.microsecond * 10
                    out += b"\x08" + ticks.to_bytes(5, "little") + day.to_bytes(3, "little")
            elif kind is BitValue:
                out += b"\x00" if value is None else bytes([1, 1 if value else 0])
            elif kind in (int, IntValue):
                out += b"\x00" if value is None else b"\x04" + struct.pack("<i", value)
            elif kind is float:
                out += b"\x00" if value is None else b"\x08" + struct.pack("<d", value)
            else:
                data = None if value is None else str(value).encode("utf-16-le")
                if data is not None and len(data) > 8000:
                    raise SqlError(8152, "String or binary data would be truncated (stand-in sends at most 4000 characters).")
                out += b"\xFF\xFF" if data is None else struct.pack("<H", len(data)) + data
    return bytes(out)


# ---------------------------------------------------------------- TDS decoding

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def skip_all_headers(self):
        self.take(self.unpack("<I") - 4)


def read_rpc_value(r):
    kind = r.unpack("<B")
    if kind in (0x26, 0x68, 0x24):  # INTN, BITN, GUID
        r.take(1)
        size = r.unpack("<B")
        if size == 0:
            return None
        raw = r.take(size)
        if kind == 0x24:
            return uuid.UUID(bytes_le=raw)
        value = int.from_bytes(raw, "little", signed=True)
        return bool(value) if kind == 0x68 else value
    if kind in (0x2A, 0x29, 0x2B):  # DATETIME2N, TIMEN, DATETIMEOFFSETN
        scale = r.unpack("<B")
        size = r.unpack("<B")
        if size == 0:
            return None
        raw = r.take(size)
        time_len = size - 3
        ticks = int.from_bytes(raw[:time_len], "little") * 10 ** (7 - scale)
        day = int.from_bytes(raw[time_len:time_len + 3], "little")
        return datetime.datetime.fromordinal(day + 1) + datetime.timedelta(microseconds=ticks // 10)
    if kind == 0x6F:  # DATETIMN
        r.take(1)
        size = r.unpack("<B")
        if size == 0:
            return None
        days, fractions = struct.unpack("<iI", r.take(8))
        return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=fractions * 10 / 3)
    if kind in (0xE7, 0xA7, 0xEF, 0xAF):  # NVARCHAR, VARCHAR, NCHAR, CHAR
        max_len = r.unpack("<H")
        r.take(5)
        encoding = "utf-16-le" if kind in (0xE7, 0xEF) else "latin-1"
        if max_len == 0xFFFF:  # PLP (max)
            total = r.unpack("<Q")
            if total == 0xFFFFFFFFFFFFFFFF:
                return None
            data = b""
            while True:
                chunk = r.unpack("<I")
                if chunk == 0:
                    return data.decode(encoding)
                data += r.take(chunk)
        size = r.unpack("<H")
        return None if size == 0xFFFF else r.take(size).decode(encoding)
    if kind in (0x63, 0x23):  # NTEXT, TEXT
        r.take(4 + 5)
        size = r.unpack("<i")
        return None if size == -1 else r.take(size).decode("utf-16-le" if kind == 0x63 else "latin-1")
    raise SqlError(8016, "The stand-in does not take parameters of TDS type 0x%02X." % kind)


def parse_rpc(payload):
    r = Reader(payload)
    r.skip_all_headers()
    name_len = r.unpack("<H")
    if name_len == 0xFFFF:
        proc = {10: "sp_executesql"}.get(r.unpack("<H"), "?")
    else:
        proc = r.take(name_len * 2).decode("utf-16-le")
    r.take(2)
    values = []
    while r.pos < len(payload):
        name = r.take(r.unpack("<B") * 2).decode("utf-16-le")
        r.take(1)
        values.append((name, read_rpc_value(r)))
    if proc.lower() != "sp_executesql":
        raise SqlError(2812, "Could not find stored procedure '%s'." % proc)
    params = {name.lower(): value for name, value in values[2:]}
    return values[0][1], params


class Connection(threading.Thread):
    def __init__(self, sock, path):
        super().__init__(daemon=True)
        self.sock, self.path, self.packet_size = sock, path, 4096
        self.session = None
        self.transaction = 0

    def read_message(self):
        payload, kind, status = b"", None, 0
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None, None
            kind, pstatus, length = struct.unpack(">BBH", header[:4])
            status |= pstatus
            payload += self.recv_exact(length - 8)
            if pstatus & 0x01:
                return kind, status, payload

    def recv_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.sock.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload, kind=0x04):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.sock.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, n + 1, 0) + chunk)

    def run(self):
        try:
            while True:
                kind, status, payload = self.read_message()
                if kind is None:
                    break
                if status & 0x08 and self.session and self.session.in_transaction():
                    self.session.db.execute("ROLLBACK")
                self.handle(kind, payload)
        except (ConnectionError, OSError):
            pass
        finally:
            if self.session and self.session.in_transaction():
                self.session.db.execute("ROLLBACK")
            self.sock.close()

    def handle(self, kind, payload):
        if kind == 0x12:  # PRELOGIN
            options = [(0, struct.pack(">IH", 0x0C000000, 0)), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
            offset, head, body = len(options) * 5 + 1, b"", b""
            for token, value in options:
                head += struct.pack(">BHH", token, offset + len(body), len(value))
                body += value
            self.send(head + b"\xFF" + body)
        elif kind == 0x10:  # LOGIN7
            self.packet_size = struct.unpack("<I", payload[8:12])[0]
            db_offset, db_len = struct.unpack("<HH", payload[68:72])
            database = payload[db_offset:db_offset + db_len * 2].decode("utf-16-le") or "master"
            self.session = Session(self.path)
            log("login to %s, packet size %d" % (database, self.packet_size))
            ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("Microsoft SQL Server") + bytes([12, 0, 0x07, 0xD0])
            self.send(env_text(1, database, "master")
                      + env_change(7, COLLATION)
                      + b"\xAD" + struct.pack("<H", len(ack)) + ack
                      + env_text(4, str(self.packet_size), "4096")
                      + done(0xFD, 0))
        elif kind == 0x0E:  # transaction manager
            r = Reader(payload)
            r.skip_all_headers()
            request = r.unpack("<H")
            descriptor = struct.pack("<Q", self.transaction)
            if request == 5:
                self.session.db.execute("BEGIN IMMEDIATE")
                self.transaction += 1
                log("BEGIN TRANSACTION")
                self.send(env_change(8, struct.pack("<Q", self.transaction)) + done(0xFD, 0))
            elif request in (7, 8):
                if self.session.in_transaction():
                    self.session.db.execute("COMMIT" if request == 7 else "ROLLBACK")
                log("COMMIT" if request == 7 else "ROLLBACK")
                self.send(env_change(9 if request == 7 else 10, b"", descriptor) + done(0xFD, 0))
            else:
                self.send(error_token(8509, "Transaction request %d is not served." % request) + done(0xFD, 0x02))
        elif kind in (0x01, 0x03):  # SQL batch, RPC
            rpc = kind == 0x03
            out = b""
            try:
                if rpc:
                    sql, params = parse_rpc(payload)
                else:
                    r = Reader(payload)
                    r.skip_all_headers()
                    sql, params = payload[r.pos:].decode("utf-16-le"), {}
                log(("RPC " if rpc else "BATCH ") + " ".join(sql.split()) + (" %r" % params if params else ""))
                for result in self.session.execute_batch(sql, params):
                    if result.columns is not None:
                        out += encode_result(result)
                    out += done(0xFF if rpc else 0xFD, 0x01, result.command, result.count)
                if rpc:
                    out += b"\x79" + struct.pack("<i", 0) + done(0xFE, 0)
                else:
                    out += done(0xFD, 0)
            except Exception as e:  # a shape the stand-in does not serve answers as SQL Server would
                e = e if isinstance(e, SqlError) else SqlError(102, "The stand-in cannot serve this statement: %r" % e)
                log("  ERROR %d: %s" % (e.number, e))
                out += error_token(e.number, str(e)) + done(0xFE if rpc else 0xFD, 0x02)
            self.send(out)
        elif kind == 0x06:  # attention
            self.send(done(0xFD, 0x20))


def run_file(path, script):
    """Runs a T-SQL file batch by batch (batches end at GO lines), printing result rows."""
    session = Session(path)
    with open(script, encoding="utf-8-sig") as f:
        batches = re.split(r"^\s*GO\s*$", f.read(), flags=re.M | re.I)
    for batch in batches:
        if batch.strip():
            for result in session.execute_batch(batch):
                for row in result.rows or []:
                    print(*row, sep="\t")
                print("(%d rows affected)" % result.count)


def main():
    global DATABASE_NAME
    parser = argparse.ArgumentParser(description="SQL Server stand-in (TDS to SQLite)")
    parser.add_argument("--data", required=True, help="SQLite file holding the database")
    parser.add_argument("--port", type=int, default=14330)
    parser.add_argument("--database", default=DATABASE_NAME)
    parser.add_argument("--run", help="run this T-SQL file against the database and exit")
    args = parser.parse_args()
    DATABASE_NAME = args.database
    if args.run:
        try:
            run_file(args.data, args.run)
        except Exception as e:
            print("Msg %d: %s" % (getattr(e, "number", 102), e), file=sys.stderr)
            sys.exit(1)
        return
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", args.port))
    server.listen(16)
    log("SQL Server stand-in on 127.0.0.1:%d, data in %s" % (args.port, args.data))
    while True:
        sock, _ = server.accept()
        Connection(sock, args.data).start()


if __name__ == "__main__":
    main()

/* Stands in for the serialization part of the product's DataLayer.dll: nodes to XML or binary and
 * back (AcnStart/Finalize/CloseSerialization, AcnSerializeNodes, AcnStartDeserialization,
 * AcnDeserializeNodes, AcnCloseDeserializationContext). */
#include "common.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

enum { nsfNone, nsfXml, nsfBinary };
#define nsoSavePath             0x0001
#define nsoBinaryCompress       0x0100
#define nsoBinaryBase64         0x0200
#define nsoXmlPretty            0x0100
#define nsoXmlDontSaveDataTypes 0x0200
#define nsoXmlAddBOM            0x0400
#define ndsoXmlDontRestoreDataTypes 0x0200

/* ---------------------------------------------------------------- base64 */

static const char s_b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static void b64_encode(Buf *b, const uint8_t *p, size_t n)
{
    size_t i;
    for (i = 0; i < n; i += 3) {
        uint32_t v = p[i] << 16;
        if (i + 1 < n) v |= p[i + 1] << 8;
        if (i + 2 < n) v |= p[i + 2];
        buf_putc(b, s_b64[(v >> 18) & 63]);
        buf_putc(b, s_b64[(v >> 12) & 63]);
        buf_putc(b, i + 1 < n ? s_b64[(v >> 6) & 63] : '=');
        buf_putc(b, i + 2 < n ? s_b64[v & 63] : '=');
    }
}

static int b64_decode(Buf *out, const char *s, size_t n)
{
    uint32_t v = 0;
    int bits = 0;
    size_t i;
    for (i = 0; i < n; i++) {
        const char *c;
        if (s[i] == '=' || s[i] == '\r' || s[i] == '\n' || s[i] == ' ' || s[i] == '\t')
            continue;
        c = strchr(s_b64, s[i]);
        if (c == NULL || s[i] == 0)
            return 0;
        v = (v << 6) | (uint32_t)(c - s_b64);
        bits += 6;
        if (bits >= 8) {
            bits -= 8;
            buf_putc(out, (char)((v >> bits) & 0xFF));
        }
    }
    return 1;
}

/* ---------------------------------------------------------------- XML */

static const char *type_name(uint16_t t)
{
    switch (t & atMaskBaseType) {
    case atString8: return "String8";
    case atString16: return "String";
    case atInt32: return "Int32";
    case atUInt32: return "UInt32";
    case atInt64: return "Int64";
    case atUInt64: return "UInt64";
    case atBool: return "Bool";
    case atBlob: return "Blob";
    case atUuid: return "Uuid";
    default: return "Empty";
    }
}

static int type_from_name(const char *s, uint16_t *t)
{
    static const uint16_t types[] = { atString8, atString16, atInt32, atUInt32, atInt64, atUInt64, atBool, atBlob, atUuid, atEmpty };
    uint16_t mv = 0;
    size_t i;
    if (strncmp(s, "MV", 2) == 0) {
        mv = atFlagMultiValue;
        s += 2;
    }
    for (i = 0; i < sizeof types / sizeof types[0]; i++)
        if (strcmp(s, type_name(types[i])) == 0) {
            *t = types[i] | mv;
            return 1;
        }
    return 0;
}

static void xml_escape(Buf *b, const char *s)
{
    for (; *s; s++) {
        switch (*s) {
        case '<': buf_puts(b, "&lt;"); break;
        case '>': buf_puts(b, "&gt;"); break;
        case '&': buf_puts(b, "&amp;"); break;
        case '"': buf_puts(b, "&quot;"); break;
        case '\r': buf_puts(b, "&#13;"); break;
        case '\n': buf_puts(b, "&#10;"); break;
        case '\t': buf_puts(b, "&#9;"); break;
        default:
            if ((unsigned char)*s < 0x20) {
                char tmp[8];
                snprintf(tmp, sizeof tmp, "&#%d;", *s);
                buf_puts(b, tmp);
            } else
                buf_putc(b, *s);
        }
    }
}

/* one value as text: blobs in base64, the rest as in presentation */
static void xml_value(Buf *b, uint16_t base, const uint8_t *p, size_t size)
{
    char tmp[64];
    switch (base) {
    case atString16: {
        char *t = utf16_to_utf8((const wchar16 *)p, size / 2);
        xml_escape(b, t);
        free(t);
        return;
    }
    case atString8: { char *t = malloc(size + 1); memcpy(t, p, size); t[size] = 0; xml_escape(b, t); free(t); return; }
    case atBlob: b64_encode(b, p, size); return;
    case atInt32: snprintf(tmp, sizeof tmp, "%d", *(const int32_t *)p); break;
    case atUInt32: snprintf(tmp, sizeof tmp, "%u", *(const uint32_t *)p); break;
    case atInt64: { long long v; memcpy(&v, p, 8); snprintf(tmp, sizeof tmp, "%lld", v); break; }
    case atUInt64: { unsigned long long v; memcpy(&v, p, 8); snprintf(tmp, sizeof tmp, "%llu", v); break; }
    case atBool: snprintf(tmp, sizeof tmp, "%s", p[0] ? "true" : "false"); break;
    case atUuid: guid_to_text(p, tmp); break;
    default: tmp[0] = 0;
    }
    buf_puts(b, tmp);
}

static void indent(Buf *b, int pretty, int level)
{
    if (pretty) {
        buf_putc(b, '\n');
        while (level-- > 0)
            buf_puts(b, "  ");
    }
}

static size_t elem_size(uint16_t base)
{
    switch (base) {
    case atInt32: case atUInt32: return 4;
    case atInt64: case atUInt64: return 8;
    case atBool: return 1;
    case atUuid: return 16;
    default: return 0;
    }
}

void xml_write_node(Buf *b, const Node *n, size_t maxDepth, int savePath, int saveTypes, int pretty, int level)
{
    size_t i;
    indent(b, pretty, level);
    buf_puts(b, "<Node");
    if (n->name) {
        buf_puts(b, " Name=\"");
        xml_escape(b, n->name);
        buf_putc(b, '"');
    }
    if (n->type) {
        buf_puts(b, " Type=\"");
        xml_escape(b, n->type);
        buf_putc(b, '"');
    }
    if (savePath) {
        char *pp = node_parent_path(n);
        buf_puts(b, " Path=\"");
        xml_escape(b, pp);
        buf_putc(b, '"');
        free(pp);
    }
    if (n->nattrs == 0 && (n->nkids == 0 || maxDepth == 0)) {
        buf_puts(b, "/>");
        return;
    }
    buf_putc(b, '>');
    for (i = 0; i < n->nattrs; i++) {
        const Attr *a = &n->attrs[i];
        uint16_t base = a->type & atMaskBaseType;
        indent(b, pretty, level + 1);
        buf_puts(b, "<Attribute Name=\"");
        xml_escape(b, a->name);
        buf_putc(b, '"');
        if (saveTypes) {
            buf_puts(b, " Type=\"");
            if (a->type & atFlagMultiValue)
                buf_puts(b, "MV");
            buf_puts(b, type_name(a->type));
            buf_putc(b, '"');
        }
        if (a->type == atEmpty) {
            buf_puts(b, "/>");
            continue;
        }
        buf_putc(b, '>');
        if (a->type & atFlagMultiValue) {
            if (base == atString16) {
                size_t cnt = a->size / 2, start = 0, k;
                const wchar16 *w = (const wchar16 *)a->data;
                if (cnt) cnt--;      /* the final terminator */
                for (k = 0; k <= cnt && a->size; k++)
                    if (k == cnt || w[k] == 0) {
                        buf_puts(b, "<Value>");
                        xml_value(b, base, (const uint8_t *)(w + start), (k - start) * 2);
                        buf_puts(b, "</Value>");
                        start = k + 1;
                    }
            } else {
                size_t sz = elem_size(base), off;
                for (off = 0; sz && off + sz <= a->size; off += sz) {
                    buf_puts(b, "<Value>");
                    xml_value(b, base, a->data + off, sz);
                    buf_puts(b, "</Value>");
                }
            }
        } else
            xml_value(b, base, a->data, base == atString16 && a->size >= 2 ? a->size - 2 : a->size);
        buf_puts(b, "</Attribute>");
    }
    if (maxDepth > 0)
        for (i = 0; i < n->nkids; i++)
            xml_write_node(b, n->kids[i], maxDepth - 1, 0, saveTypes, pretty, level + 1);
    indent(b, pretty, level);
    buf_puts(b, "</Node>");
}

/* -- a small reader for the XML written above */

typedef struct Xr {
    const char *p, *end;
    int restoreTypes;
    int bad;            /* a tag could not be read to its end: the XML is malformed */
} Xr;

static void xr_skip_ws(Xr *x)
{
    while (x->p < x->end && (*x->p == ' ' || *x->p == '\t' || *x->p == '\r' || *x->p == '\n'))
        x->p++;
}

/* skips declarations and comments; returns 1 if a tag starts at p */
static int xr_next_tag(Xr *x)
{
    for (;;) {
        xr_skip_ws(x);
        if (x->p >= x->end || *x->p != '<')
            return 0;
        if (x->end - x->p >= 2 && (x->p[1] == '?' || x->p[1] == '!')) {
            const char *close = x->p[1] == '?' ? "?>" : (x->end - x->p >= 4 && strncmp(x->p, "<!--", 4) == 0) ? "-->" : ">";
            const char *e = strstr(x->p, close);
            if (e == NULL || e >= x->end)
                return 0;
            x->p = e + strlen(close);
            continue;
        }
        return 1;
    }
}

static void unescape(Buf *b, const char *s, size_t n)
{
    size_t i = 0;
    while (i < n) {
        if (s[i] == '&') {
            const char *semi = memchr(s + i, ';', n - i);
            if (semi) {
                size_t len = (size_t)(semi - (s + i)) + 1;
                uint32_t c = 0;
                if (strncmp(s + i, "&lt;", len) == 0) c = '<';
                else if (strncmp(s + i, "&gt;", len) == 0) c = '>';
                else if (strncmp(s + i, "&amp;", len) == 0) c = '&';
                else if (strncmp(s + i, "&quot;", len) == 0) c = '"';
                else if (strncmp(s + i, "&apos;", len) == 0) c = '\'';
                else if (s[i + 1] == '#')
                    c = (uint32_t)(s[i + 2] == 'x' ? strtoul(s + i + 3, NULL, 16) : strtoul(s + i + 2, NULL, 10));
                if (c) {
                    wchar16 w[3] = { 0, 0, 0 };
                    char *u;
                    if (c >= 0x10000) {
                        w[0] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
                        w[1] = (wchar16)(0xDC00 + ((c - 0x10000) & 0x3FF));
                    } else
                        w[0] = (wchar16)c;
                    u = utf16_to_utf8(w, (size_t)-1);
                    buf_puts(b, u);
                    free(u);
                    i += len;
                    continue;
                }
            }
        }
        buf_putc(b, s[i++]);
    }
}

typedef struct Tag {
    char name[32];
    char *attrName[4];
    char *attrVal[4];
    int nattr;
    int selfClosing;
    int closing;
} Tag;

static void tag_free(Tag *t)
{
    int i;
    for (i = 0; i < t->nattr; i++) {
        free(t->attrName[i]);
        free(t->attrVal[i]);
    }
    t->nattr = 0;
}

static const char *tag_attr(const Tag *t, const char *name)
{
    int i;
    for (i = 0; i < t->nattr; i++)
        if (strcmp(t->attrName[i], name) == 0)
            return t->attrVal[i];
    return NULL;
}

static int xr_tag(Xr *x, Tag *t)
{
    size_t k = 0;
    memset(t, 0, sizeof *t);
    if (!xr_next_tag(x)) {
        x->bad |= x->p < x->end;
        return 0;
    }
    x->p++;
    if (x->p < x->end && *x->p == '/') {
        t->closing = 1;
        x->p++;
    }
    while (x->p < x->end && *x->p != ' ' && *x->p != '>' && *x->p != '/' && *x->p != '\t' && *x->p != '\r' && *x->p != '\n') {
        if (k < sizeof t->name - 1)
            t->name[k++] = *x->p;
        x->p++;
    }
    for (;;) {
        const char *ns;
        char q;
        Buf v = {0};
        xr_skip_ws(x);
        if (x->p >= x->end)
            return x->bad = 1, 0;
        if (*x->p == '/') {
            t->selfClosing = 1;
            x->p++;
            continue;
        }
        if (*x->p == '>') {
            x->p++;
            return 1;
        }
        ns = x->p;
        while (x->p < x->end && *x->p != '=')
            x->p++;
        if (x->p + 1 >= x->end)
            return x->bad = 1, 0;
        q = x->p[1];
        if (q != '"' && q != '\'')
            return x->bad = 1, 0;
        {
            const char *vs = x->p + 2, *ve = memchr(vs, q, (size_t)(x->end - vs));
            if (ve == NULL)
                return x->bad = 1, 0;
            unescape(&v, vs, (size_t)(ve - vs));
            buf_putc(&v, 0);
            if (t->nattr < 4) {
                t->attrName[t->nattr] = strndup(ns, (size_t)(x->p - ns));
                t->attrVal[t->nattr] = (char *)v.p;
                t->nattr++;
            } else
                free(v.p);
            x->p = ve + 1;
        }
    }
}

/* text up to the next '<', unescaped */
static char *xr_text(Xr *x)
{
    Buf b = {0};
    const char *s = x->p;
    while (x->p < x->end && *x->p != '<')
        x->p++;
    unescape(&b, s, (size_t)(x->p - s));
    buf_putc(&b, 0);
    return (char *)b.p;
}

/* parses one value text into bytes of the given base type */
static int parse_value(Buf *out, uint16_t base, const char *t)
{
    char *end;
    switch (base) {
    case atString16: {
        size_t len;
        wchar16 *w = utf8_to_utf16(t, &len);
        buf_put(out, w, len * 2);
        free(w);
        return 1;
    }
    case atString8: buf_puts(out, t); return 1;
    case atBlob: return b64_decode(out, t, strlen(t));
    case atInt32: { int32_t v = (int32_t)strtol(t, &end, 10); buf_put(out, &v, 4); return 1; }
    case atUInt32: { uint32_t v = (uint32_t)strtoul(t, &end, 10); buf_put(out, &v, 4); return 1; }
    case atInt64: { int64_t v = strtoll(t, &end, 10); buf_put(out, &v, 8); return 1; }
    case atUInt64: { uint64_t v = strtoull(t, &end, 10); buf_put(out, &v, 8); return 1; }
    case atBool: { uint8_t v = strcmp(t, "true") == 0 || strcmp(t, "1") == 0; buf_put(out, &v, 1); return 1; }
    case atUuid: { uint8_t g[16]; if (!guid_from_text(t, g)) return 0; buf_put(out, g, 16); return 1; }
    default: return 1;
    }
}

static HRESULT xr_attribute(Xr *x, Node *n, Tag *t)
{
    const char *name = tag_attr(t, "Name"), *tn = tag_attr(t, "Type");
    uint16_t type = atString16;
    Buf val = {0};
    if (name == NULL)
        return E_INVALID_DATA;
    if (tn && !type_from_name(tn, &type))
        return E_INVALID_DATA;
    if (!x->restoreTypes && type != atEmpty)
        type = (type & atFlagMultiValue) ? (atString16 | atFlagMultiValue) : atString16;
    if (!t->selfClosing) {
        uint16_t base = type & atMaskBaseType;
        if (type & atFlagMultiValue || (tn == NULL && x->p < x->end && strncmp(x->p, "<Value>", 7) == 0)) {
            Tag v;
            int first = 1;
            if (tn == NULL)
                type = atString16 | atFlagMultiValue, base = atString16;
            while (xr_tag(x, &v)) {
                if (v.closing) {
                    tag_free(&v);
                    break;
                }
                tag_free(&v);
                {
                    char *text = v.selfClosing ? xstrdup("") : xr_text(x);
                    uint16_t vb = x->restoreTypes ? base : atString16;
                    if (vb == atString16 && !first) {
                        wchar16 z = 0;
                        buf_put(&val, &z, 2);
                    }
                    first = 0;
                    if (!parse_value(&val, vb, text)) {
                        free(text);
                        free(val.p);
                        return E_INVALID_DATA;
                    }
                    free(text);
                    if (!v.selfClosing) {
                        Tag e;
                        xr_tag(x, &e);   /* </Value> */
                        tag_free(&e);
                    }
                }
            }
            if ((type & atMaskBaseType) == atString16 || !x->restoreTypes) {
                wchar16 z = 0;
                if (!first)
                    buf_put(&val, &z, 2);
            }
        } else {
            char *text = xr_text(x);
            Tag e;
            if (!parse_value(&val, base, text)) {
                free(text);
                free(val.p);
                return E_INVALID_DATA;
            }
            if (base == atString16) {
                wchar16 z = 0;
                buf_put(&val, &z, 2);
            }
            free(text);
            xr_tag(x, &e);   /* </Attribute> */
            tag_free(&e);
        }
    } else if (type == atString16) {
        wchar16 z = 0;
        buf_put(&val, &z, 2);
    }
    node_set_attr(n, name, type, val.p, val.n);
    n->attrs[n->nattrs - 1].modified = 0;
    free(val.p);
    return S_OK;
}

static HRESULT xr_node(Xr *x, Tag *t, Node **out)
{
    Node *n = node_new(tag_attr(t, "Name"), tag_attr(t, "Type"));
    const char *path = tag_attr(t, "Path");
    HRESULT hr = S_OK;
    int closed = t->selfClosing;
    if (path)
        n->prefix = path_normalize(path);
    if (!t->selfClosing) {
        Tag c;
        while (hr >= 0 && xr_tag(x, &c)) {
            if (c.closing) {
                tag_free(&c);
                closed = 1;
                break;
            }
            if (strcmp(c.name, "Attribute") == 0)
                hr = xr_attribute(x, n, &c);
            else if (strcmp(c.name, "Node") == 0) {
                Node *k = NULL;
                hr = xr_node(x, &c, &k);
                if (k) {
                    node_add_child(n, k);
                    node_release(k);
                }
            } else
                hr = E_INVALID_DATA;
            tag_free(&c);
        }
    }
    if (hr >= 0 && !closed)
        hr = E_INVALID_DATA;    /* the input ended inside the node */
    if (hr < 0) {
        node_release(n);
        n = NULL;
    }
    *out = n;
    return hr;
}

HRESULT xml_read_nodes(const char *text, size_t len, int restoreTypes, Node ***nodes, size_t *count)
{
    Xr x = { text, text + len, restoreTypes };
    Tag t;
    HRESULT hr = S_OK;
    size_t cap = 0;
    *nodes = NULL;
    *count = 0;
    if (len >= 3 && (unsigned char)text[0] == 0xEF && (unsigned char)text[1] == 0xBB && (unsigned char)text[2] == 0xBF)
        x.p += 3;
    while (hr >= 0 && xr_tag(&x, &t)) {
        if (strcmp(t.name, "Node") == 0 && !t.closing) {
            Node *n = NULL;
            hr = xr_node(&x, &t, &n);
            if (n) {
                if (*count == cap) {
                    cap = cap ? cap * 2 : 8;
                    *nodes = realloc(*nodes, cap * sizeof(Node *));
                }
                (*nodes)[(*count)++] = n;
            }
        } else if (strcmp(t.name, "Nodes") != 0)
            hr = E_INVALID_DATA;
        tag_free(&t);
    }
    if (hr >= 0 && x.bad)
        hr = E_INVALID_DATA;
    return hr;
}

/* ---------------------------------------------------------------- binary */

static void bin_u32(Buf *b, uint32_t v)
{
    uint8_t p[4] = { (uint8_t)v, (uint8_t)(v >> 8), (uint8_t)(v >> 16), (uint8_t)(v >> 24) };
    buf_put(b, p, 4);
}

static void bin_str(Buf *b, const char *s)
{
    if (s == NULL) {
        bin_u32(b, 0xFFFFFFFFu);
        return;
    }
    bin_u32(b, (uint32_t)strlen(s));
    buf_puts(b, s);
}

static void bin_write_node(Buf *b, const Node *n, size_t maxDepth, int savePath)
{
    size_t i;
    bin_str(b, n->name);
    bin_str(b, n->type);
    if (savePath) {
        char *pp = node_parent_path(n);
        bin_str(b, pp);
        free(pp);
    } else
        bin_str(b, NULL);
    bin_u32(b, (uint32_t)n->nattrs);
    for (i = 0; i < n->nattrs; i++) {
        bin_str(b, n->attrs[i].name);
        bin_u32(b, n->attrs[i].type);
        bin_u32(b, (uint32_t)n->attrs[i].size);
        buf_put(b, n->attrs[i].data, n->attrs[i].size);
    }
    bin_u32(b, maxDepth > 0 ? (uint32_t)n->nkids : 0);
    if (maxDepth > 0)
        for (i = 0; i < n->nkids; i++)
            bin_write_node(b, n->kids[i], maxDepth - 1, 0);
}

typedef struct Br { const uint8_t *p, *end; } Br;

static int br_u32(Br *r, uint32_t *v)
{
    if (r->end - r->p < 4)
        return 0;
    *v = r->p[0] | (r->p[1] << 8) | (r->p[2] << 16) | ((uint32_t)r->p[3] << 24);
    r->p += 4;
    return 1;
}

static int br_str(Br *r, char **s)
{
    uint32_t len;
    *s = NULL;
    if (!br_u32(r, &len))
        return 0;
    if (len == 0xFFFFFFFFu)
        return 1;
    if ((size_t)(r->end - r->p) < len)
        return 0;
    *s = strndup((const char *)r->p, len);
    r->p += len;
    return 1;
}

static Node *bin_read_node(Br *r)
{
    char *name, *type, *path;
    uint32_t na, nk, i;
    Node *n;
    if (!br_str(r, &name) || !br_str(r, &type) || !br_str(r, &path))
        return NULL;
    n = node_new(name, type);
    n->prefix = path;
    free(name);
    free(type);
    if (!br_u32(r, &na))
        goto fail;
    for (i = 0; i < na; i++) {
        char *an;
        uint32_t at, sz;
        if (!br_str(r, &an) || an == NULL || !br_u32(r, &at) || !br_u32(r, &sz) || (size_t)(r->end - r->p) < sz) {
            free(an);
            goto fail;
        }
        node_set_attr(n, an, (uint16_t)at, r->p, sz);
        n->attrs[n->nattrs - 1].modified = 0;
        r->p += sz;
        free(an);
    }
    if (!br_u32(r, &nk))
        goto fail;
    for (i = 0; i < nk; i++) {
        Node *k = bin_read_node(r);
        if (k == NULL)
            goto fail;
        node_add_child(n, k);
        node_release(k);
    }
    return n;
fail:
    node_release(n);
    return NULL;
}

static const char s_binMagic[4] = { 'A', 'C', 'N', 'B' };
static const char s_zipMagic[4] = { 'A', 'C', 'N', 'Z' };

static HRESULT bin_read_nodes(const uint8_t *data, size_t len, Node ***nodes, size_t *count)
{
    Buf dec = {0}, unz = {0};
    HRESULT hr = S_OK;
    size_t cap = 0;
    Br r;
    *nodes = NULL;
    *count = 0;
    if (len == 0)
        return S_OK;
    if (len >= 4 && memcmp(data, s_binMagic, 4) != 0 && memcmp(data, s_zipMagic, 4) != 0) {
        if (!b64_decode(&dec, (const char *)data, len))
            return E_INVALID_DATA;
        data = dec.p;
        len = dec.n;
    }
    if (len >= 8 && memcmp(data, s_zipMagic, 4) == 0) {
        uLongf rawLen = data[4] | (data[5] << 8) | (data[6] << 16) | ((uint32_t)data[7] << 24);
        unz.p = malloc(rawLen ? rawLen : 1);
        unz.n = unz.cap = rawLen;
        if (uncompress(unz.p, &rawLen, data + 8, (uLong)(len - 8)) != Z_OK) {
            free(unz.p);
            free(dec.p);
            return E_INVALID_DATA;
        }
        data = unz.p;
        len = rawLen;
    }
    if (len < 4 || memcmp(data, s_binMagic, 4) != 0)
        hr = E_INVALID_DATA;
    else {
        r.p = data + 4;
        r.end = data + len;
        while (r.p < r.end) {
            Node *n = bin_read_node(&r);
            if (n == NULL) {
                hr = E_INVALID_DATA;
                break;
            }
            if (*count == cap) {
                cap = cap ? cap * 2 : 8;
                *nodes = realloc(*nodes, cap * sizeof(Node *));
            }
            (*nodes)[(*count)++] = n;
        }
    }
    free(unz.p);
    free(dec.p);
    return hr;
}

/* ---------------------------------------------------------------- serialization context */

typedef int32_t (*WriterCb)(const void *data, size_t size, void *blobCb);

typedef struct SerCtx {
    int      fmt, opts;
    WriterCb writer;
    void    *blobCb;
    Buf      body;
} SerCtx;

EXPORT HRESULT AcnStartSerialization(int32_t fmt, int32_t opts, WriterCb writer, void *blobCb, SerCtx **out)
{
    SerCtx *c;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if ((fmt != nsfXml && fmt != nsfBinary) || writer == NULL)
        return E_INVALIDARG;
    c = calloc(1, sizeof *c);
    c->fmt = fmt;
    c->opts = opts;
    c->writer = writer;
    c->blobCb = blobCb;
    *out = c;
    return S_OK;
}

EXPORT HRESULT AcnSerializeNodes(SerCtx *c, Node **nodes, size_t count, size_t maxDepth)
{
    size_t i;
    if (c == NULL || (count && nodes == NULL))
        return E_INVALIDARG;
    g_lock();
    for (i = 0; i < count; i++) {
        if (nodes[i] == NULL)
            continue;
        if (c->fmt == nsfXml)
            xml_write_node(&c->body, nodes[i], maxDepth, (c->opts & nsoSavePath) != 0,
                           (c->opts & nsoXmlDontSaveDataTypes) == 0, (c->opts & nsoXmlPretty) != 0, 1);
        else
            bin_write_node(&c->body, nodes[i], maxDepth, (c->opts & nsoSavePath) != 0);
    }
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnFinalizeSerialization(SerCtx *c)
{
    Buf out = {0};
    HRESULT hr;
    if (c == NULL)
        return E_INVALIDARG;
    if (c->fmt == nsfXml) {
        if (c->opts & nsoXmlAddBOM)
            buf_puts(&out, "\xEF\xBB\xBF");
        buf_puts(&out, "<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        if (c->opts & nsoXmlPretty)
            buf_putc(&out, '\n');
        buf_puts(&out, "<Nodes>");
        buf_put(&out, c->body.p, c->body.n);
        if (c->opts & nsoXmlPretty)
            buf_putc(&out, '\n');
        buf_puts(&out, "</Nodes>");
    } else {
        Buf raw = {0};
        buf_put(&raw, s_binMagic, 4);
        buf_put(&raw, c->body.p, c->body.n);
        if (c->opts & nsoBinaryCompress) {
            uLongf zlen = compressBound((uLong)raw.n);
            Buf z = {0};
            buf_put(&z, s_zipMagic, 4);
            bin_u32(&z, (uint32_t)raw.n);
            buf_put(&z, NULL, 0);
            z.p = realloc(z.p, 8 + zlen);
            compress2(z.p + 8, &zlen, raw.p, (uLong)raw.n, Z_DEFAULT_COMPRESSION);
            z.n = 8 + zlen;
            free(raw.p);
            raw = z;
        }
        if (c->opts & nsoBinaryBase64) {
            b64_encode(&out, raw.p, raw.n);
            free(raw.p);
        } else
            out = raw;
    }
    hr = c->writer(out.p ? out.p : (const void *)"", out.n, c->blobCb);
    free(out.p);
    free(c->body.p);
    c->body.p = NULL;
    c->body.n = c->body.cap = 0;
    return hr;
}

EXPORT void AcnCloseSerializationContext(SerCtx *c)
{
    if (c) {
        free(c->body.p);
        free(c);
    }
}

/* ---------------------------------------------------------------- deserialization context */

typedef int32_t (*GetDataCb)(void **ppData, size_t *pSize, int32_t *bFinished, void *readerCb);

typedef struct DsrCtx {
    int       fmt, opts;
    GetDataCb getData;
    void     *readerCb;
    int       parsed;
    Node    **nodes;
    size_t    count, next;
} DsrCtx;

EXPORT HRESULT AcnStartDeserialization(int32_t fmt, int32_t opts, GetDataCb getData, void *readerCb, DsrCtx **out)
{
    DsrCtx *c;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if ((fmt != nsfXml && fmt != nsfBinary) || getData == NULL)
        return E_INVALIDARG;
    c = calloc(1, sizeof *c);
    c->fmt = fmt;
    c->opts = opts;
    c->getData = getData;
    c->readerCb = readerCb;
    *out = c;
    return S_OK;
}

/* reads everything the reader gives, then parses it */
static HRESULT dsr_parse(DsrCtx *c)
{
    Buf all = {0};
    HRESULT hr;
    int32_t finished = 0;
    while (!finished) {
        void *p = NULL;
        size_t n = 0;
        hr = c->getData(&p, &n, &finished, c->readerCb);
        if (hr < 0) {
            free(all.p);
            return hr;
        }
        if (n && p)
            buf_put(&all, p, n);
        if (n == 0)
            break;
    }
    buf_putc(&all, 0);      /* the readers may look for text past a tag, never past this */
    all.n--;
    g_lock();
    if (c->fmt == nsfXml)
        hr = xml_read_nodes((const char *)all.p, all.n, (c->opts & ndsoXmlDontRestoreDataTypes) == 0, &c->nodes, &c->count);
    else
        hr = bin_read_nodes(all.p, all.n, &c->nodes, &c->count);
    g_unlock();
    free(all.p);
    c->parsed = 1;
    return hr;
}

EXPORT HRESULT AcnDeserializeNodes(DsrCtx *c, Node **out, size_t maxCount, size_t *actual)
{
    size_t i = 0;
    if (c == NULL || out == NULL || actual == NULL)
        return E_INVALIDARG;
    *actual = 0;
    if (maxCount)
        out[0] = NULL;
    if (!c->parsed) {
        HRESULT hr = dsr_parse(c);
        if (hr < 0)
            return hr;
    }
    while (i < maxCount && c->next < c->count) {
        out[i++] = c->nodes[c->next];
        c->nodes[c->next++] = NULL;
    }
    *actual = i;
    return S_OK;
}

EXPORT void AcnCloseDeserializationContext(DsrCtx *c)
{
    size_t i;
    if (c == NULL)
        return;
    for (i = c->next; i < c->count; i++)
        if (c->nodes[i])
            node_release(c->nodes[i]);
    free(c->nodes);
    free(c);
}

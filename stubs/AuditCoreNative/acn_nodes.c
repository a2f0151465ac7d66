/* Stands in for the node part of the product's DataLayer.dll: named, typed nodes with typed
 * attributes and children (the Acn* calls of Ellavan.AuditCore's ACNode and attribute classes). */
#include "common.h"

#include <inttypes.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---------------------------------------------------------------- node core */

Node *node_new(const char *name, const char *type)
{
    Node *n = calloc(1, sizeof(Node));
    n->refs = 1;
    n->name = xstrdup(name);
    n->type = xstrdup(type);
    return n;
}

/* A node that someone holds beside its parent keeps that parent alive, so GetParent still
 * answers after the caller has dropped the parent. The release comes last: it may free n. */
static void node_sync_held(Node *n)
{
    Node *want = (n->parent != NULL && n->refs > 1) ? n->parent : NULL;
    Node *old = n->held;
    if (old == want)
        return;
    n->held = want;
    if (want)
        node_addref(want);
    if (old)
        node_release(old);
}

void node_addref(Node *n)
{
    g_lock();
    n->refs++;
    node_sync_held(n);
    g_unlock();
}

static void node_free(Node *n)
{
    size_t i;
    char *path = NULL;
    for (i = 0; i < n->nkids; i++) {
        Node *k = n->kids[i];
        /* a child someone still holds keeps its place as a root under the same path */
        if (k->refs > 1 && !k->ownPath) {
            if (path == NULL)
                path = node_path(n);
            free(k->prefix);
            k->prefix = xstrdup(path);
        }
        k->parent = NULL;
        k->ownPath = 0;
        node_release(k);
    }
    free(path);
    for (i = 0; i < n->nattrs; i++) {
        free(n->attrs[i].name);
        free(n->attrs[i].data);
    }
    free(n->attrs);
    free(n->kids);
    free(n->name);
    free(n->type);
    free(n->prefix);
    free(n);
}

void node_release(Node *n)
{
    g_lock();
    if (--n->refs == 0)
        node_free(n);
    else
        node_sync_held(n);
    g_unlock();
}

void node_add_child(Node *parent, Node *child)
{
    if (child->parent != NULL) {
        Node *old = child->parent;
        size_t i;
        for (i = 0; i < old->nkids; i++)
            if (old->kids[i] == child) {
                node_addref(child);
                node_remove_child_at(old, i);
                break;
            }
    } else
        node_addref(child);
    if (parent->nkids == parent->capkids) {
        parent->capkids = parent->capkids ? parent->capkids * 2 : 4;
        parent->kids = realloc(parent->kids, parent->capkids * sizeof(Node *));
    }
    parent->kids[parent->nkids++] = child;
    child->parent = parent;
    child->ownPath = 0;
    free(child->prefix);
    child->prefix = NULL;
    node_sync_held(child);
}

void node_remove_child_at(Node *parent, size_t i)
{
    Node *k = parent->kids[i];
    memmove(parent->kids + i, parent->kids + i + 1, (parent->nkids - i - 1) * sizeof(Node *));
    parent->nkids--;
    k->parent = NULL;
    node_release(k);
}

Node *node_child_by_name(const Node *n, const char *name)
{
    size_t i;
    for (i = 0; i < n->nkids; i++)
        if (n->kids[i]->name && name && strcmp(n->kids[i]->name, name) == 0)
            return n->kids[i];
    return NULL;
}

char *node_parent_path(const Node *n)
{
    if (n->parent && !n->ownPath)
        return node_path(n->parent);
    return xstrdup(n->prefix ? n->prefix : "");
}

char *node_path(const Node *n)
{
    char *pp = node_parent_path(n);
    char *r = path_join(pp, n->name ? n->name : "");
    free(pp);
    return r;
}

static Node *clone_rec(const Node *n, size_t depth)
{
    Node *c = node_new(n->name, n->type);
    size_t i;
    for (i = 0; i < n->nattrs; i++) {
        node_set_attr(c, n->attrs[i].name, n->attrs[i].type, n->attrs[i].data, n->attrs[i].size);
        c->attrs[i].modified = n->attrs[i].modified;
    }
    if (depth > 0)
        for (i = 0; i < n->nkids; i++) {
            Node *k = clone_rec(n->kids[i], depth - 1);
            node_add_child(c, k);
            node_release(k);
        }
    return c;
}

Node *node_clone(const Node *n, size_t maxDepth)
{
    Node *c = clone_rec(n, maxDepth);
    c->prefix = node_parent_path(n);
    return c;
}

Attr *node_find_attr(const Node *n, const char *name)
{
    size_t i;
    for (i = 0; i < n->nattrs; i++)
        if (strcmp(n->attrs[i].name, name) == 0)
            return &n->attrs[i];
    return NULL;
}

void node_set_attr(Node *n, const char *name, uint16_t type, const void *data, size_t size)
{
    Attr *a = node_find_attr(n, name);
    if (a == NULL) {
        if (n->nattrs == n->capattrs) {
            n->capattrs = n->capattrs ? n->capattrs * 2 : 4;
            n->attrs = realloc(n->attrs, n->capattrs * sizeof(Attr));
        }
        a = &n->attrs[n->nattrs++];
        a->name = xstrdup(name);
    } else
        free(a->data);
    a->type = type;
    a->size = size;
    a->data = malloc(size ? size : 1);
    if (size)
        memcpy(a->data, data, size);
    a->modified = 1;
}

void node_delete_attr_at(Node *n, size_t i)
{
    free(n->attrs[i].name);
    free(n->attrs[i].data);
    memmove(n->attrs + i, n->attrs + i + 1, (n->nattrs - i - 1) * sizeof(Attr));
    n->nattrs--;
}

int attr_equal(const Attr *a, const Attr *b)
{
    return a->type == b->type && a->size == b->size && (a->size == 0 || memcmp(a->data, b->data, a->size) == 0);
}

void node_set_str_attr(Node *n, const char *name, const char *utf8)
{
    size_t len;
    wchar16 *w = utf8_to_utf16(utf8, &len);
    node_set_attr(n, name, atString16, w, (len + 1) * sizeof(wchar16));
    free(w);
}

void node_set_u32_attr(Node *n, const char *name, uint32_t v)
{
    node_set_attr(n, name, atUInt32, &v, sizeof v);
}

void node_set_i32_attr(Node *n, const char *name, int32_t v)
{
    node_set_attr(n, name, atInt32, &v, sizeof v);
}

int node_get_str_attr(const Node *n, const char *name, char **utf8)
{
    Attr *a = node_find_attr(n, name);
    if (a == NULL || (a->type != atString16 && a->type != (atString16 | atFlagMultiValue)))
        return 0;
    *utf8 = utf16_to_utf8((const wchar16 *)a->data, a->size / 2 ? a->size / 2 - 1 : 0);
    return 1;
}

static int attr_get_u64(const Attr *a, uint64_t *v)
{
    switch (a->type) {
    case atInt32:  *v = (uint64_t)(int64_t)*(int32_t *)a->data; return 1;
    case atUInt32: *v = *(uint32_t *)a->data; return 1;
    case atInt64:
    case atUInt64: memcpy(v, a->data, 8); return 1;
    case atBool:   *v = a->data[0] != 0; return 1;
    default: return 0;
    }
}

int node_get_u32_attr(const Node *n, const char *name, uint32_t *v)
{
    Attr *a = node_find_attr(n, name);
    uint64_t u;
    if (a == NULL || !attr_get_u64(a, &u))
        return 0;
    *v = (uint32_t)u;
    return 1;
}

int node_get_bool_attr(const Node *n, const char *name, int *v)
{
    Attr *a = node_find_attr(n, name);
    uint64_t u;
    if (a == NULL || !attr_get_u64(a, &u))
        return 0;
    *v = u != 0;
    return 1;
}

/* ---------------------------------------------------------------- output helpers */

/* copies a UTF-8 text out as UTF-16; sizes count chars with the terminator */
static HRESULT put_text(const char *text, wchar16 *buf, size_t *bufSize)
{
    size_t len;
    wchar16 *w;
    if (bufSize == NULL)
        return E_POINTER;
    if (text == NULL) {
        *bufSize = 0;
        return S_OK;
    }
    w = utf8_to_utf16(text, &len);
    if (buf == NULL || *bufSize < len + 1) {
        *bufSize = len + 1;
        free(w);
        return E_INSUFFICIENT_BUFFER;
    }
    memcpy(buf, w, (len + 1) * sizeof(wchar16));
    *bufSize = len + 1;
    free(w);
    return S_OK;
}

static char *dup16(const wchar16 *s)
{
    return utf16_to_utf8(s, (size_t)-1);
}

/* ---------------------------------------------------------------- node calls */

EXPORT HRESULT AcnAddRefNode(Node *n)
{
    if (n == NULL)
        return E_POINTER;
    node_addref(n);
    return S_OK;
}

EXPORT HRESULT AcnReleaseNode(Node *n)
{
    if (n == NULL)
        return E_POINTER;
    node_release(n);
    return S_OK;
}

EXPORT HRESULT AcnCreateNode(const wchar16 *name, const wchar16 *type, Node **out)
{
    char *n = dup16(name), *t = dup16(type);
    if (out == NULL)
        return E_POINTER;
    *out = node_new(n, t);
    free(n);
    free(t);
    return S_OK;
}

EXPORT HRESULT AcnCloneNode(Node *n, size_t maxDepth, uint32_t opts, Node **out)
{
    (void)opts;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    *out = node_clone(n, maxDepth);
    g_unlock();
    return S_OK;
}

enum { nntName, nntPathToParent, nntPath };

EXPORT HRESULT AcnGetNodeName(Node *n, uint32_t nameType, wchar16 *buf, size_t *bufSize)
{
    HRESULT hr;
    char *text;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    if (nameType == nntName)
        text = xstrdup(n->name);
    else if (nameType == nntPathToParent)
        text = node_parent_path(n);
    else
        text = node_path(n);
    g_unlock();
    hr = put_text(text, buf, bufSize);
    free(text);
    return hr;
}

EXPORT HRESULT AcnGetNodeType(Node *n, wchar16 *buf, size_t *bufSize)
{
    HRESULT hr;
    char *text;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    text = xstrdup(n->type);
    g_unlock();
    hr = put_text(text, buf, bufSize);
    free(text);
    return hr;
}

EXPORT HRESULT AcnSetNodeName(Node *n, uint32_t nameType, const wchar16 *name)
{
    char *s;
    if (n == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    if (nameType == nntName) {
        free(n->name);
        n->name = s;
    } else {
        char *norm = path_normalize(s);
        free(s);
        if (nameType == nntPathToParent) {
            if (n->parent == NULL) {
                free(n->prefix);
                n->prefix = norm;
            } else
                free(norm);
        } else {
            /* the last part is the name, the rest the path to the parent */
            char *slash = strrchr(norm, '/');
            free(n->name);
            if (slash) {
                n->name = xstrdup(slash + 1);
                *slash = 0;
            } else {
                n->name = xstrdup(norm);
                norm[0] = 0;
            }
            if (n->parent == NULL) {
                free(n->prefix);
                n->prefix = norm;
            } else
                free(norm);
        }
    }
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnSetNodeType(Node *n, const wchar16 *type)
{
    char *s;
    if (n == NULL)
        return E_INVALIDARG;
    s = dup16(type);
    g_lock();
    free(n->type);
    n->type = s;
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnGetChildCount(Node *n, size_t *count)
{
    if (n == NULL || count == NULL)
        return E_INVALIDARG;
    g_lock();
    *count = n->nkids;
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnGetParent(Node *n, Node **out)
{
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    if (n->parent) {
        *out = n->parent;
        node_addref(n->parent);
    }
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnGetChildByName(Node *n, const wchar16 *name, Node **out)
{
    char *s;
    Node *k;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (n == NULL || name == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    k = node_child_by_name(n, s);
    if (k)
        node_addref(k);
    g_unlock();
    free(s);
    *out = k;
    return k ? S_OK : E_NOT_FOUND;
}

EXPORT HRESULT AcnGetChildByIndex(Node *n, size_t index, Node **out)
{
    HRESULT hr = E_NOT_FOUND;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    if (index < n->nkids) {
        *out = n->kids[index];
        node_addref(*out);
        hr = S_OK;
    }
    g_unlock();
    return hr;
}

EXPORT HRESULT AcnAddChild(Node *n, Node *child)
{
    Node *p;
    if (n == NULL || child == NULL || n == child)
        return E_INVALIDARG;
    g_lock();
    for (p = n; p; p = p->parent)
        if (p == child) {
            g_unlock();
            return E_INVALIDARG;
        }
    node_add_child(n, child);
    g_unlock();
    return S_OK;
}

EXPORT HRESULT AcnRemoveChild(Node *n, Node *child)
{
    size_t i;
    HRESULT hr = E_NOT_FOUND;
    if (n == NULL || child == NULL)
        return E_INVALIDARG;
    g_lock();
    for (i = 0; i < n->nkids; i++)
        if (n->kids[i] == child) {
            node_remove_child_at(n, i);
            hr = S_OK;
            break;
        }
    g_unlock();
    return hr;
}

EXPORT HRESULT AcnRemoveChildByIndex(Node *n, size_t index)
{
    HRESULT hr = E_NOT_FOUND;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    if (index < n->nkids) {
        node_remove_child_at(n, index);
        hr = S_OK;
    }
    g_unlock();
    return hr;
}

/* ---------------------------------------------------------------- attributes */

EXPORT HRESULT AcnSetAttribute(Node *n, const wchar16 *name, uint32_t type, const void *data, size_t size)
{
    char *s;
    if (n == NULL || name == NULL || (size && data == NULL))
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    node_set_attr(n, s, (uint16_t)type, data, type == atEmpty ? 0 : size);
    g_unlock();
    free(s);
    return S_OK;
}

EXPORT HRESULT AcnDeleteAttribute(Node *n, const wchar16 *name)
{
    char *s;
    size_t i;
    HRESULT hr = E_NOT_FOUND;
    if (n == NULL || name == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    for (i = 0; i < n->nattrs; i++)
        if (strcmp(n->attrs[i].name, s) == 0) {
            node_delete_attr_at(n, i);
            hr = S_OK;
            break;
        }
    g_unlock();
    free(s);
    return hr;
}

/* text form of a single value, used for string reads of other types and for presentation */
static char *value_text(uint16_t base, const uint8_t *p, size_t size)
{
    char tmp[64];
    switch (base) {
    case atString16: return utf16_to_utf8((const wchar16 *)p, size / 2 ? size / 2 - 1 : 0);
    case atString8:  { char *s = malloc(size + 1); memcpy(s, p, size); s[size] = 0; return s; }
    case atInt32:    snprintf(tmp, sizeof tmp, "%" PRId32, *(const int32_t *)p); break;
    case atUInt32:   snprintf(tmp, sizeof tmp, "%" PRIu32, *(const uint32_t *)p); break;
    case atInt64:    { int64_t v; memcpy(&v, p, 8); snprintf(tmp, sizeof tmp, "%" PRId64, v); break; }
    case atUInt64:   { uint64_t v; memcpy(&v, p, 8); snprintf(tmp, sizeof tmp, "%" PRIu64, v); break; }
    case atBool:     snprintf(tmp, sizeof tmp, "%s", p[0] ? "true" : "false"); break;
    case atUuid:     guid_to_text(p, tmp); break;
    default:         tmp[0] = 0; break;
    }
    return xstrdup(tmp);
}

static size_t type_size(uint16_t base)
{
    switch (base) {
    case atInt32: case atUInt32: return 4;
    case atInt64: case atUInt64: return 8;
    case atBool: return 1;
    case atUuid: return 16;
    default: return 0;
    }
}

/* converts one attribute to the requested type; *out is malloc'ed */
static HRESULT convert_attr(const Attr *a, uint16_t des, uint8_t **out, size_t *outSize)
{
    uint16_t base = a->type & atMaskBaseType, dbase = des & atMaskBaseType;
    if (des == a->type || des == atEmpty || dbase == atBlob
        || (des == (atString16 | atFlagMultiValue) && a->type == atString16)
        || (des == atString16 && a->type == (atString16 | atFlagMultiValue))) {
        *out = malloc(a->size ? a->size : 1);
        memcpy(*out, a->data, a->size);
        *outSize = a->size;
        return S_OK;
    }
    if (a->type & atFlagMultiValue)
        return DISP_E_TYPEMISMATCH;
    if (des == atString16) {
        char *t = value_text(base, a->data, a->size);
        size_t len;
        wchar16 *w = utf8_to_utf16(t, &len);
        free(t);
        *out = (uint8_t *)w;
        *outSize = (len + 1) * 2;
        return S_OK;
    }
    if (des & atFlagMultiValue)
        return DISP_E_TYPEMISMATCH;
    {
        uint64_t u = 0;
        size_t sz = type_size(dbase);
        if (sz == 0 || dbase == atUuid) {
            if (dbase == atUuid && base == atString16) {
                char *t = value_text(base, a->data, a->size);
                uint8_t g[16];
                int ok = guid_from_text(t, g);
                free(t);
                if (!ok)
                    return DISP_E_TYPEMISMATCH;
                *out = malloc(16);
                memcpy(*out, g, 16);
                *outSize = 16;
                return S_OK;
            }
            return DISP_E_TYPEMISMATCH;
        }
        if (base == atString16) {
            char *t = value_text(base, a->data, a->size), *end;
            if (strcmp(t, "true") == 0)
                u = 1;
            else if (strcmp(t, "false") == 0)
                u = 0;
            else {
                u = (t[0] == '-') ? (uint64_t)strtoll(t, &end, 10) : strtoull(t, &end, 10);
                if (*t == 0 || *end != 0) {
                    free(t);
                    return DISP_E_TYPEMISMATCH;
                }
            }
            free(t);
        } else if (!attr_get_u64(a, &u))
            return DISP_E_TYPEMISMATCH;
        *out = malloc(8);
        if (dbase == atBool)
            (*out)[0] = u != 0;
        else if (sz == 4) {
            uint32_t v = (uint32_t)u;
            memcpy(*out, &v, 4);
        } else
            memcpy(*out, &u, 8);
        *outSize = sz;
        return S_OK;
    }
}

EXPORT HRESULT AcnGetAttribute(Node *n, const wchar16 *name, uint16_t *desType, void *buf, size_t *bufSize,
                               uint16_t *originalType)
{
    char *s;
    Attr *a;
    HRESULT hr = S_OK;
    uint8_t *val = NULL;
    size_t size = 0;
    if (originalType)
        *originalType = atEmpty;
    if (n == NULL || name == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    a = node_find_attr(n, s);
    free(s);
    if (a == NULL) {
        g_unlock();
        return E_NOT_FOUND;
    }
    if (originalType)
        *originalType = a->type;
    if (bufSize == NULL) {   /* only asks whether it exists */
        g_unlock();
        return S_OK;
    }
    hr = convert_attr(a, desType ? *desType : a->type, &val, &size);
    g_unlock();
    if (hr < 0)
        return hr;
    if (*bufSize < size || (buf == NULL && size > 0)) {
        *bufSize = size;
        free(val);
        return E_INSUFFICIENT_BUFFER;
    }
    if (size)
        memcpy(buf, val, size);
    *bufSize = size;
    free(val);
    return S_OK;
}

EXPORT HRESULT AcnGetAttributeNames(Node *n, wchar16 *buf, size_t *bufSize)
{
    Buf b = {0};
    size_t i, len = 0;
    HRESULT hr = S_OK;
    wchar16 *w = NULL;
    if (n == NULL || bufSize == NULL)
        return E_INVALIDARG;
    g_lock();
    for (i = 0; i < n->nattrs; i++) {
        if (i)
            buf_putc(&b, 0);
        buf_puts(&b, n->attrs[i].name);
    }
    buf_putc(&b, 0);
    g_unlock();
    if (n->nattrs == 0) {
        *bufSize = 0;
        return S_OK;
    }
    /* names are NUL-separated: convert part by part */
    {
        Buf wb = {0};
        size_t pos = 0;
        while (pos + 1 < b.n) {
            char *part = xstrdup((char *)b.p + pos);
            size_t plen;
            wchar16 *pw = utf8_to_utf16(part, &plen);
            wchar16 zero = 0;
            buf_put(&wb, pw, plen * 2);
            buf_put(&wb, &zero, 2);
            pos += strlen(part) + 1;
            free(part);
            free(pw);
        }
        w = (wchar16 *)wb.p;
        len = wb.n / 2;      /* includes the final terminator */
    }
    if (buf == NULL || *bufSize < len) {
        *bufSize = len;
        hr = E_INSUFFICIENT_BUFFER;
    } else {
        memcpy(buf, w, len * 2);
        *bufSize = len;
    }
    free(w);
    free(b.p);
    return hr;
}

EXPORT HRESULT AcnGetModifiedState(Node *n, const wchar16 *name, int32_t *modified)
{
    char *s;
    Attr *a;
    if (n == NULL || name == NULL || modified == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    a = node_find_attr(n, s);
    if (a)
        *modified = a->modified;
    g_unlock();
    free(s);
    return a ? S_OK : E_NOT_FOUND;
}

EXPORT HRESULT AcnSetModifiedState(Node *n, const wchar16 *name, int32_t modified)
{
    char *s;
    Attr *a;
    if (n == NULL || name == NULL)
        return E_INVALIDARG;
    s = dup16(name);
    g_lock();
    a = node_find_attr(n, s);
    if (a)
        a->modified = modified != 0;
    g_unlock();
    free(s);
    return a ? S_OK : E_NOT_FOUND;
}

/* ---------------------------------------------------------------- presentation */

static void present(Buf *b, const Node *n, int recursive, int level)
{
    size_t i;
    char *path = node_path(n);
    int k;
    for (k = 0; k < level; k++)
        buf_puts(b, "  ");
    buf_puts(b, n->name ? n->name : "");
    buf_puts(b, " [");
    buf_puts(b, n->type ? n->type : "");
    buf_puts(b, "] ");
    buf_puts(b, path);
    buf_putc(b, '\n');
    free(path);
    for (i = 0; i < n->nattrs; i++) {
        const Attr *a = &n->attrs[i];
        uint16_t base = a->type & atMaskBaseType;
        for (k = 0; k <= level; k++)
            buf_puts(b, "  ");
        buf_puts(b, a->name);
        buf_puts(b, " = ");
        if (a->type & atFlagMultiValue) {
            size_t sz = type_size(base), off = 0;
            buf_putc(b, '{');
            if (base == atString16) {
                char *t = value_text(base, a->data, a->size);
                buf_puts(b, t);      /* stops at the first value */
                free(t);
            } else
                for (off = 0; sz && off + sz <= a->size; off += sz) {
                    char *t = value_text(base, a->data + off, sz);
                    if (off)
                        buf_puts(b, ", ");
                    buf_puts(b, t);
                    free(t);
                }
            buf_putc(b, '}');
        } else if (base == atBlob) {
            char tmp[32];
            snprintf(tmp, sizeof tmp, "<%zu bytes>", a->size);
            buf_puts(b, tmp);
        } else {
            char *t = value_text(base, a->data, a->size);
            buf_puts(b, t);
            free(t);
        }
        buf_putc(b, '\n');
    }
    if (recursive)
        for (i = 0; i < n->nkids; i++)
            present(b, n->kids[i], recursive, level + 1);
}

EXPORT HRESULT AcnGetStringPresentation(Node *n, int32_t recursive, wchar16 *buf, size_t *bufSize)
{
    Buf b = {0};
    HRESULT hr;
    if (n == NULL)
        return E_INVALIDARG;
    g_lock();
    present(&b, n, recursive, 0);
    g_unlock();
    buf_putc(&b, 0);
    hr = put_text((char *)b.p, buf, bufSize);
    free(b.p);
    return hr;
}

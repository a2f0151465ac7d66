/* Stands in for the product's components library (named component instances, references on
 * them, library initialization) and holds the helpers the other files of this stand-in share. */
#include "common.h"

#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static pthread_mutex_t s_lock;
static pthread_once_t s_lockOnce = PTHREAD_ONCE_INIT;
static int s_initCount;

static void lock_init(void)
{
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&s_lock, &a);
}

void g_lock(void)
{
    pthread_once(&s_lockOnce, lock_init);
    pthread_mutex_lock(&s_lock);
}

void g_unlock(void)
{
    pthread_mutex_unlock(&s_lock);
}

/* ---------------------------------------------------------------- components */

void comp_init(Comp *c, int kind, void (*destroy)(Comp *))
{
    c->kind = kind;
    c->refs = 1;
    c->destroy = destroy;
}

void comp_addref(Comp *c)
{
    g_lock();
    c->refs++;
    g_unlock();
}

void comp_release(Comp *c)
{
    int last;
    g_lock();
    last = (--c->refs == 0);
    g_unlock();
    if (last)
        c->destroy(c);
}

EXPORT HRESULT CompLibInitialize(void)
{
    g_lock();
    s_initCount++;
    g_unlock();
    return S_OK;
}

EXPORT HRESULT CompLibUninitialize(void)
{
    g_lock();
    if (s_initCount > 0)
        s_initCount--;
    g_unlock();
    return S_OK;
}

EXPORT HRESULT CompGetNamedInstance(const wchar16 *name, const uint8_t *iid, Comp **out)
{
    char *n;
    HRESULT hr = S_OK;
    (void)iid;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (name == NULL)
        return E_INVALIDARG;
    n = utf16_to_utf8(name, (size_t)-1);
    if (strcmp(n, "ConfigServer.Proxy") == 0)
        *out = cfg_proxy_new();
    else if (strcmp(n, "AuditArchive.Writer") == 0)
        *out = archive_writer_new();
    else
        hr = REGDB_E_CLASSNOTREG;
    free(n);
    return hr;
}

EXPORT HRESULT CompAddRef(Comp *c)
{
    if (c == NULL)
        return E_POINTER;
    comp_addref(c);
    return S_OK;
}

EXPORT HRESULT CompRelease(Comp *c)
{
    if (c == NULL)
        return E_POINTER;
    comp_release(c);
    return S_OK;
}

/* ---------------------------------------------------------------- data folder */

static void mkdirs(const char *dir)
{
    char *p = xstrdup(dir), *s;
    for (s = p + 1; *s; s++) {
        if (*s == '/') {
            *s = 0;
            mkdir(p, 0777);
            *s = '/';
        }
    }
    mkdir(p, 0777);
    free(p);
}

/* The folder comes from ELLAVAN_AUDITCORE_DIR, read on every call, so programs started with the
 * same setting share one store, and a test can point it at a temporary folder. */
char *data_dir(void)
{
    const char *env = getenv("ELLAVAN_AUDITCORE_DIR");
    char *dir;
    if (env != NULL && *env)
        dir = xstrdup(env);
    else {
        const char *home = getenv("HOME");
        dir = path_join(home ? home : "/tmp", ".ellavan/auditcore");
        if (dir[0] != '/') {
            char *t = malloc(strlen(dir) + 2);
            sprintf(t, "/%s", dir);
            free(dir);
            dir = t;
        }
    }
    mkdirs(dir);
    return dir;
}

/* ---------------------------------------------------------------- strings */

char *xstrdup(const char *s)
{
    return s ? strdup(s) : NULL;
}

char *utf16_to_utf8(const wchar16 *s, size_t len)
{
    Buf b = {0};
    size_t i;
    if (s == NULL)
        return NULL;
    if (len == (size_t)-1)
        for (len = 0; s[len]; len++) ;
    for (i = 0; i < len; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            buf_putc(&b, (char)c);
        else if (c < 0x800) {
            buf_putc(&b, (char)(0xC0 | (c >> 6)));
            buf_putc(&b, (char)(0x80 | (c & 0x3F)));
        } else if (c < 0x10000) {
            buf_putc(&b, (char)(0xE0 | (c >> 12)));
            buf_putc(&b, (char)(0x80 | ((c >> 6) & 0x3F)));
            buf_putc(&b, (char)(0x80 | (c & 0x3F)));
        } else {
            buf_putc(&b, (char)(0xF0 | (c >> 18)));
            buf_putc(&b, (char)(0x80 | ((c >> 12) & 0x3F)));
            buf_putc(&b, (char)(0x80 | ((c >> 6) & 0x3F)));
            buf_putc(&b, (char)(0x80 | (c & 0x3F)));
        }
    }
    buf_putc(&b, 0);
    return (char *)b.p;
}

wchar16 *utf8_to_utf16(const char *s, size_t *outLen)
{
    size_t n = strlen(s), i = 0, o = 0;
    wchar16 *w = malloc((n + 1) * sizeof(wchar16));
    const unsigned char *u = (const unsigned char *)s;
    while (i < n) {
        uint32_t c = u[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= (0x3F >> extra);
        i++;
        while (extra-- > 0 && i < n)
            c = (c << 6) | (u[i++] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            w[o++] = (wchar16)(0xD800 + (c >> 10));
            w[o++] = (wchar16)(0xDC00 + (c & 0x3FF));
        } else
            w[o++] = (wchar16)c;
    }
    w[o] = 0;
    if (outLen)
        *outLen = o;
    return w;
}

char *path_normalize(const char *p)
{
    Buf b = {0};
    const char *s;
    int sep = 0;
    if (p == NULL)
        p = "";
    for (s = p; *s; s++) {
        char c = (*s == '\\') ? '/' : *s;
        if (c == '/') {
            sep = 1;
            continue;
        }
        if (sep && b.n)
            buf_putc(&b, '/');
        sep = 0;
        buf_putc(&b, c);
    }
    buf_putc(&b, 0);
    return (char *)b.p;
}

char *path_join(const char *a, const char *b)
{
    char *r;
    if (a == NULL || !*a)
        return xstrdup(b ? b : "");
    if (b == NULL || !*b)
        return xstrdup(a);
    r = malloc(strlen(a) + strlen(b) + 2);
    sprintf(r, "%s/%s", a, b);
    return r;
}

void guid_to_text(const uint8_t *g, char out[37])
{
    uint32_t d1 = g[0] | (g[1] << 8) | (g[2] << 16) | ((uint32_t)g[3] << 24);
    unsigned d2 = g[4] | (g[5] << 8), d3 = g[6] | (g[7] << 8);
    snprintf(out, 37, "%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x",
             d1, d2, d3, g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
}

int guid_from_text(const char *s, uint8_t g[16])
{
    unsigned v[11];
    uint32_t d1;
    int i;
    if (*s == '{')
        s++;
    if (sscanf(s, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x",
               &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7], &v[8], &v[9], &v[10]) != 11)
        return 0;
    d1 = v[0];
    g[0] = d1; g[1] = d1 >> 8; g[2] = d1 >> 16; g[3] = d1 >> 24;
    g[4] = v[1]; g[5] = v[1] >> 8; g[6] = v[2]; g[7] = v[2] >> 8;
    for (i = 0; i < 8; i++)
        g[8 + i] = (uint8_t)v[3 + i];
    return 1;
}

void guid_new(uint8_t g[16])
{
    int fd = open("/dev/urandom", O_RDONLY);
    if (fd < 0 || read(fd, g, 16) != 16) {
        int i;
        for (i = 0; i < 16; i++)
            g[i] = (uint8_t)rand();
    }
    if (fd >= 0)
        close(fd);
    g[7] = (g[7] & 0x0F) | 0x40;
    g[8] = (g[8] & 0x3F) | 0x80;
}

/* ---------------------------------------------------------------- buffers */

void buf_put(Buf *b, const void *p, size_t n)
{
    if (b->n + n > b->cap) {
        size_t cap = b->cap ? b->cap : 256;
        while (cap < b->n + n)
            cap *= 2;
        b->p = realloc(b->p, cap);
        b->cap = cap;
    }
    if (n)
        memcpy(b->p + b->n, p, n);
    b->n += n;
}

void buf_puts(Buf *b, const char *s)
{
    buf_put(b, s, strlen(s));
}

void buf_putc(Buf *b, char c)
{
    buf_put(b, &c, 1);
}

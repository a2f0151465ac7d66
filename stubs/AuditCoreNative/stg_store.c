/* Stands in for the storage part of the product's DataLayer.dll (Stg* calls) and for
 * ConfigServerProxy.dll (Cfg* subscription calls): a configuration store of node trees keyed by
 * path, kept in ConfigStore.xml under the folder data_dir() names (ELLAVAN_AUDITCORE_DIR), with
 * store modes, deletion and retrieval by path filters, paged retrieval, operation groups applied
 * all or nothing, and subscriptions called back on changes made through this library. */
#include "common.h"

#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

enum { esmUpdate = 0, esmUpdateModified = 1, esmOverride = 2, esmReplace = 3 };
enum {
    enmcNodeDeleted = 0x01, enmcNodeCreated = 0x02, enmcAttributesModified = 0x04,
    enmcChildrenAdded = 0x08, enmcChildrenRemoved = 0x10
};
enum { ecsoSendInitial = 0x01, ecsoSendModifiedData = 0x02 };
#define DEPTH_ALL ((size_t)0x7FFFFFFF)

/* ---------------------------------------------------------------- the store file */

static Node       *s_root;
static char       *s_dir;
static int         s_haveFile;
static struct stat s_st;
static int         s_lockFd = -1;

static char *store_file(const char *dir, const char *name)
{
    return path_join(dir, name);
}

static void store_reset(void)
{
    if (s_root)
        node_release(s_root);
    s_root = node_new(NULL, NULL);
}

static HRESULT store_load(const char *file)
{
    FILE *f = fopen(file, "rb");
    Buf b = {0};
    char chunk[65536];
    size_t n, i, count = 0;
    Node **nodes = NULL;
    HRESULT hr;
    store_reset();
    if (f == NULL)
        return S_OK;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
        buf_put(&b, chunk, n);
    fclose(f);
    buf_putc(&b, 0);
    b.n--;
    hr = xml_read_nodes((const char *)b.p, b.n, 1, &nodes, &count);
    for (i = 0; i < count; i++) {
        node_add_child(s_root, nodes[i]);
        node_release(nodes[i]);
    }
    free(nodes);
    free(b.p);
    return hr;
}

static int same_file(const struct stat *a, const struct stat *b)
{
    return a->st_dev == b->st_dev && a->st_ino == b->st_ino && a->st_size == b->st_size
        && a->st_mtim.tv_sec == b->st_mtim.tv_sec && a->st_mtim.tv_nsec == b->st_mtim.tv_nsec;
}

/* takes the process lock and the store's file lock, and reads the file if another program
 * changed it */
static HRESULT store_begin(void)
{
    char *dir, *file, *lockName;
    struct stat st;
    HRESULT hr = S_OK;
    g_lock();
    dir = data_dir();
    if (s_dir == NULL || strcmp(dir, s_dir) != 0) {
        free(s_dir);
        s_dir = dir;
        s_haveFile = 0;
        store_reset();
    } else
        free(dir);
    lockName = store_file(s_dir, "ConfigStore.lock");
    s_lockFd = open(lockName, O_CREAT | O_RDWR, 0666);
    free(lockName);
    if (s_lockFd < 0 || flock(s_lockFd, LOCK_EX) != 0) {
        if (s_lockFd >= 0)
            close(s_lockFd);
        s_lockFd = -1;
        g_unlock();
        return E_FAIL;
    }
    file = store_file(s_dir, "ConfigStore.xml");
    if (stat(file, &st) == 0) {
        if (!s_haveFile || !same_file(&st, &s_st)) {
            hr = store_load(file);
            s_st = st;
            s_haveFile = 1;
        }
    } else if (s_haveFile) {
        store_reset();
        s_haveFile = 0;
    }
    free(file);
    if (hr < 0) {
        flock(s_lockFd, LOCK_UN);
        close(s_lockFd);
        s_lockFd = -1;
        g_unlock();
    }
    return hr;
}

static HRESULT store_save(void)
{
    char *file = store_file(s_dir, "ConfigStore.xml"), *tmp = store_file(s_dir, "ConfigStore.xml.tmp");
    Buf b = {0};
    size_t i;
    FILE *f;
    HRESULT hr = S_OK;
    buf_puts(&b, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Nodes>");
    for (i = 0; i < s_root->nkids; i++)
        xml_write_node(&b, s_root->kids[i], DEPTH_ALL, 0, 1, 1, 1);
    buf_puts(&b, "\n</Nodes>\n");
    f = fopen(tmp, "wb");
    if (f == NULL || fwrite(b.p, 1, b.n, f) != b.n || fclose(f) != 0 || rename(tmp, file) != 0)
        hr = E_FAIL;
    else if (stat(file, &s_st) == 0)
        s_haveFile = 1;
    free(b.p);
    free(file);
    free(tmp);
    return hr;
}

static void store_end(void)
{
    if (s_lockFd >= 0) {
        flock(s_lockFd, LOCK_UN);
        close(s_lockFd);
        s_lockFd = -1;
    }
    g_unlock();
}

static Node *store_find(const char *path)
{
    char *norm = path_normalize(path), *part, *save = NULL;
    Node *n = s_root;
    if (*norm == 0) {
        free(norm);
        return NULL;
    }
    for (part = strtok_r(norm, "/", &save); part && n; part = strtok_r(NULL, "/", &save))
        n = node_child_by_name(n, part);
    free(norm);
    return n;
}

/* ---------------------------------------------------------------- modifications */

typedef struct Mod { char *path; uint32_t mask; Node *data; } Mod;
typedef struct Mods { Mod *v; size_t n, cap; } Mods;

static void mod_add(Mods *m, const char *path, uint32_t mask)
{
    size_t i;
    if (mask == 0 || path == NULL || *path == 0)
        return;
    for (i = 0; i < m->n; i++)
        if (strcmp(m->v[i].path, path) == 0) {
            m->v[i].mask |= mask;
            return;
        }
    if (m->n == m->cap) {
        m->cap = m->cap ? m->cap * 2 : 8;
        m->v = realloc(m->v, m->cap * sizeof(Mod));
    }
    m->v[m->n].path = xstrdup(path);
    m->v[m->n].mask = mask;
    m->v[m->n].data = NULL;
    m->n++;
}

static void mods_free(Mods *m)
{
    size_t i;
    for (i = 0; i < m->n; i++) {
        free(m->v[i].path);
        if (m->v[i].data)
            node_release(m->v[i].data);
    }
    free(m->v);
    m->v = NULL;
    m->n = m->cap = 0;
}

static void mod_created(Mods *m, const Node *n)
{
    char *p = node_path(n);
    size_t i;
    mod_add(m, p, enmcNodeCreated);
    free(p);
    for (i = 0; i < n->nkids; i++)
        mod_created(m, n->kids[i]);
}

/* ---------------------------------------------------------------- operations */

static void merge(Node *dst, const Node *src, int mode, Mods *mods)
{
    uint32_t m = 0;
    size_t i;
    char *path;
    if (mode == esmOverride)
        for (i = dst->nattrs; i-- > 0;)
            if (node_find_attr(src, dst->attrs[i].name) == NULL) {
                node_delete_attr_at(dst, i);
                m |= enmcAttributesModified;
            }
    for (i = 0; i < src->nattrs; i++) {
        const Attr *a = &src->attrs[i];
        Attr *old = node_find_attr(dst, a->name);
        if (mode == esmUpdateModified && !a->modified && old != NULL)
            continue;
        if (old == NULL || !attr_equal(old, a)) {
            node_set_attr(dst, a->name, a->type, a->data, a->size);
            m |= enmcAttributesModified;
        }
    }
    if (src->type && (dst->type == NULL || strcmp(src->type, dst->type) != 0)) {
        free(dst->type);
        dst->type = xstrdup(src->type);
        m |= enmcAttributesModified;
    }
    for (i = 0; i < src->nkids; i++) {
        Node *k = src->kids[i], *dk = node_child_by_name(dst, k->name);
        if (dk == NULL) {
            Node *c = node_clone(k, DEPTH_ALL);
            node_add_child(dst, c);
            mod_created(mods, c);
            node_release(c);
            m |= enmcChildrenAdded;
        } else
            merge(dk, k, mode, mods);
    }
    path = node_path(dst);
    mod_add(mods, path, m);
    free(path);
}

static void replace(Node *parent, size_t index, const Node *src, Mods *mods)
{
    Node *old = parent->kids[index], *c = node_clone(src, DEPTH_ALL);
    uint32_t m = 0;
    size_t i;
    char *path;
    if (old->nattrs != c->nattrs)
        m |= enmcAttributesModified;
    for (i = 0; i < c->nattrs; i++) {
        Attr *a = node_find_attr(old, c->attrs[i].name);
        if (a == NULL || !attr_equal(a, &c->attrs[i]))
            m |= enmcAttributesModified;
    }
    for (i = 0; i < old->nkids; i++)
        if (node_child_by_name(c, old->kids[i]->name) == NULL)
            m |= enmcChildrenRemoved;
    for (i = 0; i < c->nkids; i++)
        if (node_child_by_name(old, c->kids[i]->name) == NULL) {
            m |= enmcChildrenAdded;
            mod_created(mods, c->kids[i]);
        }
    /* the new tree takes the old one's place among its siblings */
    node_add_child(parent, c);
    memmove(parent->kids + index + 1, parent->kids + index, (parent->nkids - 1 - index) * sizeof(Node *));
    parent->kids[index] = c;
    node_release(c);
    node_remove_child_at(parent, index + 1);
    path = node_path(c);
    mod_add(mods, path, m);
    free(path);
}

static HRESULT store_one(const Node *node, int mode, Mods *mods)
{
    char *path, *slash, *last;
    Node *parent, *existing;
    size_t i;
    if (mode < esmUpdate || mode > esmReplace)
        return E_INVALIDARG;
    {
        char *raw = node_path(node);
        path = path_normalize(raw);
        free(raw);
    }
    if (*path == 0) {
        free(path);
        return EC_STORAGE_INVALID_NODE_PATH;
    }
    slash = strrchr(path, '/');
    if (slash) {
        *slash = 0;
        last = slash + 1;
        parent = store_find(path);
    } else {
        last = path;
        parent = s_root;
    }
    if (parent == NULL) {
        free(path);
        return EC_STORAGE_MISSING_PARENT_NODE;
    }
    existing = node_child_by_name(parent, last);
    if (existing == NULL) {
        Node *c = node_clone(node, DEPTH_ALL);
        free(c->name);
        c->name = xstrdup(last);
        node_add_child(parent, c);
        mod_created(mods, c);
        if (parent != s_root) {
            char *pp = node_path(parent);
            mod_add(mods, pp, enmcChildrenAdded);
            free(pp);
        }
        node_release(c);
    } else if (mode == esmReplace) {
        for (i = 0; parent->kids[i] != existing; i++) ;
        replace(parent, i, node, mods);
    } else
        merge(existing, node, mode, mods);
    free(path);
    return S_OK;
}

typedef struct Filter { char *path; int isParent; size_t maxDepth; } Filter;

static HRESULT parse_filter(const Node *f, Filter *out)
{
    uint32_t depth;
    memset(out, 0, sizeof *out);
    if (f == NULL || f->type == NULL || strcmp(f->type, "FilterByPath") != 0)
        return EC_STORAGE_INVALID_FILTER;
    if (!node_get_str_attr(f, "NodePath", &out->path))
        out->path = xstrdup("");
    {
        char *norm = path_normalize(out->path);
        free(out->path);
        out->path = norm;
    }
    if (!node_get_bool_attr(f, "IsParent", &out->isParent))
        out->isParent = 0;
    out->maxDepth = node_get_u32_attr(f, "MaxDepth", &depth) ? depth : DEPTH_ALL;
    return S_OK;
}

static HRESULT delete_by(const Node *filter, Mods *mods)
{
    Filter f;
    HRESULT hr = parse_filter(filter, &f);
    Node *n;
    if (hr < 0)
        return hr;
    n = (f.isParent && *f.path == 0) ? s_root : store_find(f.path);
    if (n != NULL) {
        Node *parent = f.isParent ? n : n->parent;
        char *pp = node_path(parent);
        size_t i;
        for (i = parent->nkids; i-- > 0;) {
            Node *k = parent->kids[i];
            if (f.isParent || k == n) {
                char *kp = node_path(k);
                mod_add(mods, kp, enmcNodeDeleted);
                free(kp);
                node_remove_child_at(parent, i);
                if (parent != s_root)
                    mod_add(mods, pp, enmcChildrenRemoved);
            }
        }
        free(pp);
    }
    free(f.path);
    return S_OK;
}

/* what is read from the store counts as unmodified */
static void clear_modified(Node *n)
{
    size_t i;
    for (i = 0; i < n->nattrs; i++)
        n->attrs[i].modified = 0;
    for (i = 0; i < n->nkids; i++)
        clear_modified(n->kids[i]);
}

static HRESULT retrieve_by(const Node *filter, Node ***out, size_t *count)
{
    Filter f;
    HRESULT hr = parse_filter(filter, &f);
    Node *n;
    *out = NULL;
    *count = 0;
    if (hr < 0)
        return hr;
    n = (f.isParent && *f.path == 0) ? s_root : store_find(f.path);
    if (n != NULL) {
        if (f.isParent) {
            size_t i;
            *out = malloc((n->nkids ? n->nkids : 1) * sizeof(Node *));
            for (i = 0; i < n->nkids; i++)
                clear_modified((*out)[(*count)++] = node_clone(n->kids[i], f.maxDepth));
        } else {
            *out = malloc(sizeof(Node *));
            clear_modified((*out)[(*count)++] = node_clone(n, f.maxDepth));
        }
    }
    free(f.path);
    return S_OK;
}

/* fills in the current data of each changed node that still exists */
static void mods_snapshot(Mods *mods)
{
    size_t i;
    for (i = 0; i < mods->n; i++)
        if (!(mods->v[i].mask & enmcNodeDeleted)) {
            Node *n = store_find(mods->v[i].path);
            if (n)
                mods->v[i].data = node_clone(n, DEPTH_ALL);
        }
}

/* ---------------------------------------------------------------- subscriptions */

typedef int32_t (*ModifyCb)(void *hSubscription, int32_t bInitialData, Node *container);

typedef struct Sub {
    Comp        c;
    uint8_t     id[16];
    char       *path;
    size_t      maxDepth;
    uint32_t    mask, opts;
    ModifyCb    cb;
    int         active, listed;
    struct Sub *next;
} Sub;

static Sub *s_subs;

static void sub_unlink(Sub *s)
{
    Sub **pp;
    for (pp = &s_subs; *pp; pp = &(*pp)->next)
        if (*pp == s) {
            *pp = s->next;
            break;
        }
    s->listed = 0;
}

static void sub_destroy(Comp *c)
{
    Sub *s = (Sub *)c;
    g_lock();
    if (s->listed)
        sub_unlink(s);
    g_unlock();
    free(s->path);
    free(s);
}

/* depth of path below base, or -1 when it is not under it */
static long depth_below(const char *base, const char *path)
{
    size_t bl = strlen(base);
    long d = 0;
    const char *p;
    if (bl) {
        if (strncmp(base, path, bl) != 0 || (path[bl] != 0 && path[bl] != '/'))
            return -1;
        path += bl;
        if (*path == 0)
            return 0;
        path++;
    }
    for (d = 1, p = path; *p; p++)
        if (*p == '/')
            d++;
    return d;
}

static Node *modification_node(const char *path, uint32_t mask, const Node *data, size_t depth)
{
    Node *m = node_new("Modification", "Modification");
    node_set_str_attr(m, "ModifiedNodePath", path);
    node_set_u32_attr(m, "ChangesMask", mask);
    if (data) {
        Node *d = node_clone(data, depth);
        char *pp = node_parent_path(data);
        node_add_child(m, d);
        /* the data keeps the path it has in the store */
        d->prefix = pp;
        d->ownPath = 1;
        node_release(d);
    }
    return m;
}

static void notify(Mods *mods)
{
    Sub **subs;
    size_t n = 0, i, j;
    Sub *s;
    if (mods->n == 0)
        return;
    g_lock();
    for (s = s_subs; s; s = s->next)
        n++;
    subs = malloc((n ? n : 1) * sizeof(Sub *));
    n = 0;
    for (s = s_subs; s; s = s->next)
        if (s->active) {
            comp_addref(&s->c);
            subs[n++] = s;
        }
    g_unlock();
    for (i = 0; i < n; i++) {
        Node *container;
        s = subs[i];
        g_lock();
        container = node_new("Modifications", "ModifyContainer");
        for (j = 0; j < mods->n; j++) {
            long d = depth_below(s->path, mods->v[j].path);
            uint32_t mask = mods->v[j].mask & s->mask;
            if (d < 0 || (size_t)d > s->maxDepth || mask == 0)
                continue;
            {
                size_t left = s->maxDepth - (size_t)d;
                Node *m = modification_node(mods->v[j].path, mask,
                                            (s->opts & ecsoSendModifiedData) ? mods->v[j].data : NULL, left);
                node_add_child(container, m);
                node_release(m);
            }
        }
        g_unlock();
        if (container->nkids > 0 && s->active)
            s->cb(s, 0, container);
        node_release(container);
        comp_release(&s->c);
    }
    free(subs);
}

/* ---------------------------------------------------------------- components */

static void plain_destroy(Comp *c)
{
    free(c);
}

Comp *cfg_proxy_new(void)
{
    Comp *c = calloc(1, sizeof(Comp));
    comp_init(c, COMP_CFG_PROXY, plain_destroy);
    return c;
}

typedef struct Op { int del, mode; Node **nodes; size_t count; } Op;
typedef struct OpGroup { Comp c; Op *ops; size_t n, cap; } OpGroup;

static void ops_clear(OpGroup *g)
{
    size_t i, k;
    for (i = 0; i < g->n; i++) {
        for (k = 0; k < g->ops[i].count; k++)
            node_release(g->ops[i].nodes[k]);
        free(g->ops[i].nodes);
    }
    free(g->ops);
    g->ops = NULL;
    g->n = g->cap = 0;
}

static void group_destroy(Comp *c)
{
    ops_clear((OpGroup *)c);
    free(c);
}

static void group_add(OpGroup *g, int del, int mode, Node *const *nodes, size_t count)
{
    size_t k;
    Op *op;
    if (g->n == g->cap) {
        g->cap = g->cap ? g->cap * 2 : 4;
        g->ops = realloc(g->ops, g->cap * sizeof(Op));
    }
    op = &g->ops[g->n++];
    op->del = del;
    op->mode = mode;
    op->count = count;
    op->nodes = malloc((count ? count : 1) * sizeof(Node *));
    for (k = 0; k < count; k++)
        op->nodes[k] = node_clone(nodes[k], DEPTH_ALL);
}

typedef struct Retrieval { Comp c; Node **nodes; size_t count, next; } Retrieval;

static void retrieval_destroy(Comp *c)
{
    Retrieval *r = (Retrieval *)c;
    size_t i;
    for (i = r->next; i < r->count; i++)
        node_release(r->nodes[i]);
    free(r->nodes);
    free(r);
}

static int is_stg(const Comp *c)
{
    return c != NULL && c->kind == COMP_CFG_PROXY;
}

static int is_group(const Comp *c)
{
    return c != NULL && c->kind == COMP_OPGROUP;
}

/* runs ops on the store: all or nothing */
static HRESULT run_ops(const Op *ops, size_t n)
{
    Mods mods = {0};
    HRESULT hr;
    Node *snapshot;
    size_t i, k;
    hr = store_begin();
    if (hr < 0)
        return hr;
    snapshot = node_clone(s_root, DEPTH_ALL);
    for (i = 0; i < n && hr >= 0; i++)
        for (k = 0; k < ops[i].count && hr >= 0; k++)
            hr = ops[i].del ? delete_by(ops[i].nodes[k], &mods) : store_one(ops[i].nodes[k], ops[i].mode, &mods);
    if (hr >= 0)
        hr = store_save();
    if (hr < 0) {
        node_release(s_root);
        s_root = snapshot;
        mods_free(&mods);
    } else {
        node_release(snapshot);
        mods_snapshot(&mods);
    }
    store_end();
    notify(&mods);
    mods_free(&mods);
    return hr;
}

/* ---------------------------------------------------------------- Stg* calls */

EXPORT HRESULT StgCreateStorage(const wchar16 *type, Node *config, const wchar16 *name, int32_t allowOpenExisting, Comp **out)
{
    (void)type; (void)config; (void)name; (void)allowOpenExisting;
    if (out == NULL)
        return E_POINTER;
    *out = cfg_proxy_new();
    return S_OK;
}

EXPORT HRESULT StgOpenStorageInstance(const wchar16 *name, Comp **out)
{
    (void)name;
    if (out == NULL)
        return E_POINTER;
    *out = cfg_proxy_new();
    return S_OK;
}

EXPORT HRESULT StgCreateOperationsGroup(Comp *stg, Comp **out)
{
    OpGroup *g;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (!is_stg(stg))
        return E_HANDLE;
    g = calloc(1, sizeof *g);
    comp_init(&g->c, COMP_OPGROUP, group_destroy);
    *out = &g->c;
    return S_OK;
}

EXPORT HRESULT StgFinalizeOperationsGroup(Comp *stg, Comp *grp)
{
    OpGroup *g = (OpGroup *)grp;
    HRESULT hr;
    if (!is_stg(stg) || !is_group(grp))
        return E_HANDLE;
    hr = run_ops(g->ops, g->n);
    g_lock();
    ops_clear(g);
    g_unlock();
    return hr;
}

EXPORT HRESULT StgStoreData(Comp *stg, Comp *grp, int32_t mode, Node **nodes, size_t count)
{
    Op op;
    size_t k;
    if (!is_stg(stg))
        return E_HANDLE;
    if (count && nodes == NULL)
        return E_INVALIDARG;
    for (k = 0; k < count; k++)
        if (nodes[k] == NULL)
            return E_INVALIDARG;
    if (mode < esmUpdate || mode > esmReplace)
        return E_INVALIDARG;
    if (grp != NULL) {
        if (!is_group(grp))
            return E_HANDLE;
        g_lock();
        group_add((OpGroup *)grp, 0, mode, nodes, count);
        g_unlock();
        return S_OK;
    }
    op.del = 0;
    op.mode = mode;
    op.nodes = nodes;
    op.count = count;
    return run_ops(&op, 1);
}

EXPORT HRESULT StgDeleteData(Comp *stg, Comp *grp, Node *filter)
{
    Op op;
    Filter f;
    HRESULT hr;
    if (!is_stg(stg))
        return E_HANDLE;
    g_lock();
    hr = parse_filter(filter, &f);
    g_unlock();
    if (hr < 0)
        return hr;
    free(f.path);
    if (grp != NULL) {
        if (!is_group(grp))
            return E_HANDLE;
        g_lock();
        group_add((OpGroup *)grp, 1, 0, &filter, 1);
        g_unlock();
        return S_OK;
    }
    op.del = 1;
    op.mode = 0;
    op.nodes = &filter;
    op.count = 1;
    return run_ops(&op, 1);
}

static void hand_out(Retrieval *r, Node **arr, size_t max, size_t *count)
{
    size_t i = 0;
    while (i < max && r->next < r->count)
        arr[i++] = r->nodes[r->next++];
    *count = i;
}

EXPORT HRESULT StgRetrieveData(Comp *stg, Node *filter, Comp **ctx, Node **arr, size_t max, size_t *count)
{
    Retrieval *r;
    HRESULT hr;
    if (ctx)
        *ctx = NULL;
    if (count)
        *count = 0;
    if (!is_stg(stg))
        return E_HANDLE;
    if (count == NULL || (max && arr == NULL))
        return E_INVALIDARG;
    r = calloc(1, sizeof *r);
    comp_init(&r->c, COMP_RETRIEVAL, retrieval_destroy);
    hr = store_begin();
    if (hr >= 0) {
        hr = retrieve_by(filter, &r->nodes, &r->count);
        store_end();
    }
    if (hr < 0) {
        retrieval_destroy(&r->c);
        return hr;
    }
    hand_out(r, arr, max, count);
    if (ctx)
        *ctx = &r->c;
    else
        retrieval_destroy(&r->c);
    return S_OK;
}

EXPORT HRESULT StgRetrieveNextData(Comp *stg, Comp *ctx, Node **arr, size_t max, size_t *count)
{
    if (count)
        *count = 0;
    if (!is_stg(stg) || ctx == NULL || ctx->kind != COMP_RETRIEVAL)
        return E_HANDLE;
    if (count == NULL || (max && arr == NULL))
        return E_INVALIDARG;
    g_lock();
    hand_out((Retrieval *)ctx, arr, max, count);
    g_unlock();
    return S_OK;
}

/* ---------------------------------------------------------------- Cfg* calls */

EXPORT HRESULT CfgServiceCreateSubscription(Comp *proxy, Node *filter, Node *cfg, ModifyCb cb, Comp **out)
{
    Filter f;
    HRESULT hr;
    Sub *s;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (!is_stg(proxy))
        return E_HANDLE;
    if (cb == NULL || cfg == NULL)
        return E_INVALIDARG;
    g_lock();
    hr = parse_filter(filter, &f);
    if (hr < 0) {
        g_unlock();
        return hr;
    }
    s = calloc(1, sizeof *s);
    comp_init(&s->c, COMP_SUBSCRIPTION, sub_destroy);
    guid_new(s->id);
    s->path = f.path;
    s->maxDepth = f.maxDepth;
    if (!node_get_u32_attr(cfg, "ChangesMask", &s->mask))
        s->mask = 0x1F;
    if (!node_get_u32_attr(cfg, "SubscribeOptions", &s->opts))
        s->opts = 0;
    s->cb = cb;
    s->listed = 1;
    s->next = s_subs;
    s_subs = s;
    g_unlock();
    *out = &s->c;
    return S_OK;
}

static HRESULT check_sub(Comp *c)
{
    return (c != NULL && c->kind == COMP_SUBSCRIPTION) ? S_OK : E_HANDLE;
}

EXPORT HRESULT CfgServiceRemoveSubscription(Comp *proxy, Comp *sub)
{
    HRESULT hr = S_OK;
    if (!is_stg(proxy) || check_sub(sub) < 0)
        return E_HANDLE;
    g_lock();
    if (((Sub *)sub)->listed) {
        ((Sub *)sub)->active = 0;
        sub_unlink((Sub *)sub);
    } else
        hr = EC_CFGSERVICE_UNKNOWN_SUBSCRIPTION_ID;
    g_unlock();
    return hr;
}

EXPORT HRESULT CfgServiceRemoveAllSubscriptions(Comp *proxy)
{
    if (!is_stg(proxy))
        return E_HANDLE;
    g_lock();
    while (s_subs) {
        s_subs->active = 0;
        sub_unlink(s_subs);
    }
    g_unlock();
    return S_OK;
}

EXPORT HRESULT CfgSubscriptionGetId(Comp *sub, uint8_t *id)
{
    if (check_sub(sub) < 0 || id == NULL)
        return E_HANDLE;
    memcpy(id, ((Sub *)sub)->id, 16);
    return S_OK;
}

EXPORT HRESULT CfgSubscriptionStart(Comp *sub)
{
    Sub *s = (Sub *)sub;
    Node *container = NULL;
    HRESULT hr;
    if (check_sub(sub) < 0)
        return E_HANDLE;
    if (!s->listed)
        return EC_CFGSERVICE_UNKNOWN_SUBSCRIPTION_ID;
    s->active = 1;
    if (!(s->opts & ecsoSendInitial))
        return S_OK;
    hr = store_begin();
    if (hr < 0)
        return hr;
    {
        Node *n = store_find(s->path);
        if (n) {
            Node *m = modification_node(s->path, 0, n, s->maxDepth);
            container = node_new("Modifications", "ModifyContainer");
            node_add_child(container, m);
            node_release(m);
        }
    }
    store_end();
    if (container) {
        s->cb(s, 1, container);
        node_release(container);
    }
    return S_OK;
}

EXPORT HRESULT CfgSubscriptionPause(Comp *sub)
{
    if (check_sub(sub) < 0)
        return E_HANDLE;
    ((Sub *)sub)->active = 0;
    return S_OK;
}

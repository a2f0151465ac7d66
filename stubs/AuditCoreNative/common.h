/* Stands in for the shared internals of the product's native client libraries (DataLayer.dll,
 * ConfigServerProxy.dll, AuditArchiveWriter.dll and the components library): the node tree, the
 * component objects and the helpers the other files of this stand-in share. */
#ifndef AUDITCORE_NATIVE_COMMON_H
#define AUDITCORE_NATIVE_COMMON_H

#include <stddef.h>
#include <stdint.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t HRESULT;
typedef uint16_t wchar16;

#define S_OK                        ((HRESULT)0)
#define S_FALSE                     ((HRESULT)1)
#define E_NOTIMPL                   ((HRESULT)0x80004001)
#define E_POINTER                   ((HRESULT)0x80004003)
#define E_FAIL                      ((HRESULT)0x80004005)
#define E_HANDLE                    ((HRESULT)0x80070006)
#define E_OUTOFMEMORY               ((HRESULT)0x8007000E)
#define E_INVALIDARG                ((HRESULT)0x80070057)
#define E_INSUFFICIENT_BUFFER       ((HRESULT)0x8007007A)
#define E_NOT_FOUND                 ((HRESULT)0x80070490)
#define E_INVALID_DATA              ((HRESULT)0x8007000D)
#define DISP_E_TYPEMISMATCH         ((HRESULT)0x80020005)
#define REGDB_E_CLASSNOTREG         ((HRESULT)0x80040154)
#define EC_STORAGE_MISSING_PARENT_NODE  ((HRESULT)0x80040303)
#define EC_STORAGE_INVALID_NODE_PATH    ((HRESULT)0x80040304)
#define EC_STORAGE_INVALID_FILTER       ((HRESULT)0x80040305)
#define EC_AUDITARCHIVE_BUSY            ((HRESULT)0x80040703)
#define EC_CFGSERVICE_UNKNOWN_SUBSCRIPTION_ID ((HRESULT)0x80040801)

/* AttributeType of the managed side */
enum {
    atEmpty = 0, atString8, atString16, atInt32, atUInt32, atInt64, atUInt64, atBool,
    atBlob = 12, atUuid,
    atFlagMultiValue = 0x0100,
    atMaskBaseType = 0x00FF
};

typedef struct Attr {
    char     *name;
    uint16_t  type;
    uint8_t  *data;
    size_t    size;
    int       modified;
} Attr;

typedef struct Node {
    int           refs;
    char         *name;      /* UTF-8, may be NULL */
    char         *type;      /* UTF-8, may be NULL */
    char         *prefix;    /* path to parent of a node that has no parent node */
    int           ownPath;   /* keeps prefix under a parent (node data inside a modification) */
    struct Node  *parent;    /* not counted, but see held */
    struct Node  *held;      /* the parent, counted while someone beside it holds this node */
    struct Node **kids;      /* each counted */
    size_t        nkids, capkids;
    Attr         *attrs;
    size_t        nattrs, capattrs;
} Node;

/* one lock for every node and component operation of the process */
void g_lock(void);
void g_unlock(void);

/* nodes (acn_nodes.c) */
Node   *node_new(const char *name, const char *type);
void    node_addref(Node *n);
void    node_release(Node *n);
Node   *node_clone(const Node *n, size_t maxDepth);
void    node_add_child(Node *parent, Node *child);     /* takes a new reference */
void    node_remove_child_at(Node *parent, size_t i);
Node   *node_child_by_name(const Node *n, const char *name);
char   *node_path(const Node *n);                       /* malloc'ed */
char   *node_parent_path(const Node *n);                /* malloc'ed */
Attr   *node_find_attr(const Node *n, const char *name);
void    node_set_attr(Node *n, const char *name, uint16_t type, const void *data, size_t size);
void    node_delete_attr_at(Node *n, size_t i);
int     attr_equal(const Attr *a, const Attr *b);
void    node_set_str_attr(Node *n, const char *name, const char *utf8);
void    node_set_u32_attr(Node *n, const char *name, uint32_t v);
void    node_set_i32_attr(Node *n, const char *name, int32_t v);
int     node_get_str_attr(const Node *n, const char *name, char **utf8);   /* 1 if found */
int     node_get_u32_attr(const Node *n, const char *name, uint32_t *v);
int     node_get_bool_attr(const Node *n, const char *name, int *v);

/* strings */
char     *xstrdup(const char *s);
char     *utf16_to_utf8(const wchar16 *s, size_t len);   /* len in chars, (size_t)-1: NUL-terminated */
wchar16  *utf8_to_utf16(const char *s, size_t *outLen);  /* outLen without terminator */
char     *path_normalize(const char *p);                  /* '\\' -> '/', no empty components */
char     *path_join(const char *a, const char *b);
void      guid_to_text(const uint8_t *g, char out[37]);
int       guid_from_text(const char *s, uint8_t g[16]);
void      guid_new(uint8_t g[16]);

/* growable byte buffer */
typedef struct Buf { uint8_t *p; size_t n, cap; } Buf;
void buf_put(Buf *b, const void *p, size_t n);
void buf_puts(Buf *b, const char *s);
void buf_putc(Buf *b, char c);

/* serialization (acn_serialize.c) */
void    xml_write_node(Buf *b, const Node *n, size_t maxDepth, int savePath, int saveTypes, int pretty, int level);
HRESULT xml_read_nodes(const char *text, size_t len, int restoreTypes, Node ***nodes, size_t *count);

/* components (components.c) */
enum { COMP_CFG_PROXY = 1, COMP_ARCHIVE_WRITER, COMP_OPGROUP, COMP_RETRIEVAL, COMP_SUBSCRIPTION, COMP_SERVICE_HANDLER };
typedef struct Comp {
    int   kind;
    int   refs;
    void (*destroy)(struct Comp *c);
} Comp;
void   comp_init(Comp *c, int kind, void (*destroy)(Comp *));
void   comp_addref(Comp *c);
void   comp_release(Comp *c);
Comp  *cfg_proxy_new(void);         /* stg_store.c */
Comp  *archive_writer_new(void);    /* archive_writer.c */

/* the folder holding the configuration store and the archive */
char  *data_dir(void);

#endif

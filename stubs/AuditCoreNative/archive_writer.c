/* Stands in for the product's AuditArchiveWriter.dll (IACAuditArchiveWriter_PutRecords): each
 * record is appended as one line of XML, with a new record id (RID), to AuditArchive.log under the
 * folder data_dir() names (ELLAVAN_AUDITCORE_DIR). A record with neither attributes nor children
 * is rejected with E_INVALIDARG; when the archive stays locked by another writer the record is
 * answered Busy (EC_AUDITARCHIVE_BUSY). */
#include "common.h"

#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

static void plain_destroy(Comp *c)
{
    free(c);
}

Comp *archive_writer_new(void)
{
    Comp *c = calloc(1, sizeof(Comp));
    comp_init(c, COMP_ARCHIVE_WRITER, plain_destroy);
    return c;
}

/* the archive file, opened and locked; -1 when it stayed locked (busy) */
static int archive_open(void)
{
    char *dir = data_dir(), *file = path_join(dir, "AuditArchive.log");
    int fd = open(file, O_CREAT | O_WRONLY | O_APPEND, 0666), tries;
    free(dir);
    free(file);
    if (fd < 0)
        return -1;
    for (tries = 0; tries < 50; tries++) {
        struct timespec ts = { 0, 20 * 1000 * 1000 };
        if (flock(fd, LOCK_EX | LOCK_NB) == 0)
            return fd;
        nanosleep(&ts, NULL);
    }
    close(fd);
    return -1;
}

/* writes one record; fills the result node's PutRecordResult, ErrorCode and RID */
static void put_one(int fd, const Node *record, Node *result)
{
    HRESULT code = S_OK;
    char rid[40];
    if (record->nattrs == 0 && record->nkids == 0)
        code = E_INVALIDARG;
    else if (fd < 0)
        code = EC_AUDITARCHIVE_BUSY;
    else {
        uint8_t g[16];
        Buf line = {0};
        guid_new(g);
        rid[0] = '{';
        guid_to_text(g, rid + 1);
        strcat(rid, "}");
        buf_puts(&line, "<Record RID=\"");
        buf_puts(&line, rid);
        buf_puts(&line, "\">");
        xml_write_node(&line, record, 0x7FFFFFFF, 0, 1, 0, 0);
        buf_puts(&line, "</Record>\n");
        if (write(fd, line.p, line.n) != (ssize_t)line.n)
            code = E_FAIL;
        free(line.p);
    }
    node_set_str_attr(result, "PutRecordResult", code == S_OK ? "Accepted" : code == EC_AUDITARCHIVE_BUSY ? "Busy" : "Rejected");
    node_set_i32_attr(result, "ErrorCode", code);
    node_set_str_attr(result, "RID", code == S_OK ? rid : "");
}

EXPORT HRESULT IACAuditArchiveWriter_PutRecords(Comp *writer, Node *records, Node **out)
{
    Node *result;
    int fd, bulk;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (writer == NULL || writer->kind != COMP_ARCHIVE_WRITER)
        return E_HANDLE;
    if (records == NULL)
        return E_INVALIDARG;
    fd = archive_open();
    g_lock();
    bulk = records->type && (strcmp(records->type, "PutRecordsBulk") == 0 || strcmp(records->type, "PutRecordsBulkWithResult") == 0);
    result = node_new("PutRecordsResult", "PutRecordsResult");
    if (!bulk)
        put_one(fd, records, result);
    else {
        size_t i;
        HRESULT first = S_OK;
        for (i = 0; i < records->nkids; i++) {
            Node *r = node_new(records->kids[i]->name, "PutRecordResult");
            Attr *code;
            put_one(fd, records->kids[i], r);
            code = node_find_attr(r, "ErrorCode");
            if (first == S_OK && *(int32_t *)code->data != S_OK)
                first = *(int32_t *)code->data;
            node_add_child(result, r);
            node_release(r);
        }
        /* the whole put is accepted when every record is */
        node_set_str_attr(result, "PutRecordResult", first == S_OK ? "Accepted" : first == EC_AUDITARCHIVE_BUSY ? "Busy" : "Rejected");
        node_set_i32_attr(result, "ErrorCode", first);
    }
    g_unlock();
    if (fd >= 0) {
        flock(fd, LOCK_UN);
        close(fd);
    }
    *out = result;
    return S_OK;
}

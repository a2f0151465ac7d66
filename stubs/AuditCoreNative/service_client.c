/* Stands in for the AuditCore Windows service as its native client library reaches it
 * (AcsOpenHandler, AcsProcessRequest): a request channel to one of the service's named handlers,
 * released through CompRelease. The "UsageStatistics" handler keeps each request it takes as one
 * XML line in UsageStatistics.log under the folder data_dir() names (ELLAVAN_AUDITCORE_DIR) and
 * answers an empty node; a request it cannot keep there fails with E_FAIL. The service's other
 * handlers (the AD lookups: no AD here) are refused with REGDB_E_CLASSNOTREG. */
#include "common.h"

#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static void plain_destroy(Comp *c)
{
    free(c);
}

EXPORT HRESULT AcsOpenHandler(const wchar16 *handlerName, Comp **out)
{
    char *n;
    HRESULT hr = S_OK;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (handlerName == NULL)
        return E_INVALIDARG;
    n = utf16_to_utf8(handlerName, (size_t)-1);
    if (strcmp(n, "UsageStatistics") == 0) {
        Comp *c = calloc(1, sizeof(Comp));
        comp_init(c, COMP_SERVICE_HANDLER, plain_destroy);
        *out = c;
    } else
        hr = REGDB_E_CLASSNOTREG;
    free(n);
    return hr;
}

EXPORT HRESULT AcsProcessRequest(Comp *handler, Node *request, Node **out)
{
    Buf line = {0};
    char *dir, *file;
    int fd;
    HRESULT hr = S_OK;
    if (out == NULL)
        return E_POINTER;
    *out = NULL;
    if (handler == NULL || handler->kind != COMP_SERVICE_HANDLER)
        return E_HANDLE;
    if (request == NULL)
        return E_INVALIDARG;
    g_lock();
    xml_write_node(&line, request, 0x7FFFFFFF, 0, 1, 0, 0);
    g_unlock();
    buf_putc(&line, '\n');
    dir = data_dir();
    file = path_join(dir, "UsageStatistics.log");
    fd = open(file, O_CREAT | O_WRONLY | O_APPEND, 0666);
    if (fd < 0 || write(fd, line.p, line.n) != (ssize_t)line.n)
        hr = E_FAIL;
    if (fd >= 0)
        close(fd);
    free(dir);
    free(file);
    free(line.p);
    if (hr == S_OK)
        *out = node_new(NULL, NULL);
    return hr;
}

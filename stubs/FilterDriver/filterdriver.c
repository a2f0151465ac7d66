/*
 * Stand-in for the file-system filter driver as DriverFilter (061) reaches it: the fltlib.dll calls
 * (FilterConnectCommunicationPort, FilterGetMessage, FilterReplyMessage, FilterSendMessage,
 * FilterAttach, FilterDetach, FilterGetDosName) and the kernel32 calls around them
 * (CreateIoCompletionPort, GetQueuedCompletionStatus, CloseHandle, RtlZeroMemory, RtlMoveMemory,
 * QueryDosDeviceW, GetLogicalDriveStringsW). Mapped in through DriverFilter.exe.config.
 * An endless GetQueuedCompletionStatus wakes every 200 ms with WAIT_TIMEOUT, so that the port's
 * listener sees StopReceiving and Mono can end the program.
 *
 * FLTSTUB_MESSAGES  file of driver messages, back to back, each one starting with its 24-byte
 *                   header whose second int (data_size) is the message's whole length; the port
 *                   hands them out one by one, then has nothing more to give.
 * FLTSTUB_VOLUMES   the machine's volumes, "C:=\Device\HarddiskVolume1;E:=\Device\HarddiskVolume2"
 *                   (this one volume C: when unset).
 * FLTSTUB_LOG       file where each call the driver receives is noted, one line a call.
 */
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t wchar16;

#define S_OK 0
#define E_HANDLE ((int32_t)0x80070006)
#define E_INSUFFICIENT_BUFFER ((int32_t)0x8007007A)
#define E_NOT_FOUND ((int32_t)0x80070002)
#define E_IO_PENDING ((int32_t)0x800703E5)
#define HEADER_SIZE 24
#define FILTER_MESSAGE_HEADER_SIZE 16

struct completion {
    void *overlapped;
    uint32_t bytes;
};

enum { KIND_PORT = 0x504f5254, KIND_IOCP = 0x494f4350 };

struct iocp {
    int kind;
    pthread_mutex_t lock;
    pthread_cond_t ready;
    struct completion queue[64];
    int head, count, closed;
};

struct port {
    int kind;
    FILE *messages;
    struct iocp *iocp;
    uint64_t next_id;
    int closed, drained;
};

static void note(const char *format, ...)
{
    const char *path = getenv("FLTSTUB_LOG");
    if (!path)
        return;
    FILE *log = fopen(path, "a");
    if (!log)
        return;
    va_list args;
    va_start(args, format);
    vfprintf(log, format, args);
    va_end(args);
    fputc('\n', log);
    fclose(log);
}

/* UTF-16 text to plain text, characters above 0x7f as '?'. */
static void narrow(const wchar16 *text, char *out, size_t size)
{
    size_t i = 0;
    for (; text && text[i] && i + 1 < size; i++)
        out[i] = text[i] < 0x80 ? (char)text[i] : '?';
    out[i] = 0;
}

static int same_text(const char *a, const char *b)
{
    for (; *a && *b; a++, b++)
        if ((*a | 0x20) != (*b | 0x20) && *a != *b)
            return 0;
    return *a == *b;
}

/* Finds the volume by drive ("c:") or by device ("\device\harddiskvolume1"). */
static int find_volume(const char *name, int by_device, char *drive, char *device)
{
    const char *list = getenv("FLTSTUB_VOLUMES");
    if (!list)
        list = "C:=\\Device\\HarddiskVolume1";
    char copy[1024];
    snprintf(copy, sizeof copy, "%s", list);
    for (char *item = strtok(copy, ";"); item; item = strtok(NULL, ";")) {
        char *eq = strchr(item, '=');
        if (!eq)
            continue;
        *eq = 0;
        if (same_text(by_device ? eq + 1 : item, name)) {
            if (drive) strcpy(drive, item);
            if (device) strcpy(device, eq + 1);
            return 1;
        }
    }
    return 0;
}

static void widen(const char *text, wchar16 *out)
{
    while (*text)
        *out++ = (wchar16)*text++;
    *out = 0;
}

/* ---- fltlib ---- */

int32_t FilterConnectCommunicationPort(const wchar16 *name, uint32_t options, const void *context,
    uint16_t context_size, void *security, void **port)
{
    char text[512];
    narrow(name, text, sizeof text);
    struct port *p = calloc(1, sizeof *p);
    p->kind = KIND_PORT;
    const char *path = getenv("FLTSTUB_MESSAGES");
    if (path)
        p->messages = fopen(path, "rb");
    *port = p;
    note("connect %s", text);
    return S_OK;
}

int32_t FilterGetMessage(void *handle, void *buffer, uint32_t size, void *overlapped)
{
    struct port *p = handle;
    if (!p || p->closed)
        return E_HANDLE;

    unsigned char header[HEADER_SIZE];
    if (!p->messages || fread(header, 1, HEADER_SIZE, p->messages) != HEADER_SIZE) {
        /* Nothing more from the driver: the request stays pending. */
        if (!p->drained)
            note("pending");
        p->drained = 1;
        return E_IO_PENDING;
    }
    int32_t length;
    memcpy(&length, header + 4, 4);
    if (length < HEADER_SIZE || (uint32_t)length + FILTER_MESSAGE_HEADER_SIZE > size) {
        note("message too large %d", length);
        return E_INSUFFICIENT_BUFFER;
    }

    unsigned char *out = buffer;
    uint32_t reply_length = 0;
    uint64_t id = ++p->next_id;
    memcpy(out, &reply_length, 4);
    memset(out + 4, 0, 4);
    memcpy(out + 8, &id, 8);
    memcpy(out + FILTER_MESSAGE_HEADER_SIZE, header, HEADER_SIZE);
    if (fread(out + FILTER_MESSAGE_HEADER_SIZE + HEADER_SIZE, 1, length - HEADER_SIZE, p->messages)
        != (size_t)(length - HEADER_SIZE))
        return E_HANDLE;

    int32_t syscall;
    memcpy(&syscall, header + 16, 4);
    note("message %llu syscall %d size %d", (unsigned long long)id, syscall, length);

    struct iocp *q = p->iocp;
    if (q) {
        pthread_mutex_lock(&q->lock);
        if (q->count < 64) {
            struct completion *c = &q->queue[(q->head + q->count++) % 64];
            c->overlapped = overlapped;
            c->bytes = FILTER_MESSAGE_HEADER_SIZE + length;
        }
        pthread_cond_signal(&q->ready);
        pthread_mutex_unlock(&q->lock);
    }
    return E_IO_PENDING;
}

int32_t FilterReplyMessage(void *handle, void *reply, uint32_t size)
{
    note("reply %u", size);
    return handle ? S_OK : E_HANDLE;
}

int32_t FilterSendMessage(void *handle, void *in, uint32_t in_size, void *out, uint32_t out_size,
    uint32_t *returned)
{
    struct port *p = handle;
    if (!p || p->closed)
        return E_HANDLE;
    int32_t type = 0;
    if (in && in_size >= 4)
        memcpy(&type, in, 4);
    note("send type %d size %u", type, in_size);
    if (returned)
        *returned = 0;
    return S_OK;
}

int32_t FilterAttach(const wchar16 *filter, const wchar16 *volume, const wchar16 *instance,
    uint32_t instance_size, wchar16 *attached)
{
    char f[256], v[256];
    narrow(filter, f, sizeof f);
    narrow(volume, v, sizeof v);
    note("attach %s %s", f, v);
    return find_volume(v, 1, NULL, NULL) || find_volume(v, 0, NULL, NULL) ? S_OK : E_NOT_FOUND;
}

int32_t FilterDetach(const wchar16 *filter, const wchar16 *volume, const wchar16 *instance)
{
    char f[256], v[256];
    narrow(filter, f, sizeof f);
    narrow(volume, v, sizeof v);
    note("detach %s %s", f, v);
    return S_OK;
}

int32_t FilterGetDosName(const wchar16 *volume, wchar16 *dos_name, uint32_t size)
{
    char v[512], drive[64];
    narrow(volume, v, sizeof v);
    if (!find_volume(v, 1, drive, NULL))
        return E_NOT_FOUND;
    if ((strlen(drive) + 1) * 2 > size)
        return E_INSUFFICIENT_BUFFER;
    widen(drive, dos_name);
    return S_OK;
}

/* ---- kernel32 ---- */

void *CreateIoCompletionPort(void *file, void *existing, uintptr_t key, uint32_t threads)
{
    struct port *p = file;
    struct iocp *q = calloc(1, sizeof *q);
    q->kind = KIND_IOCP;
    pthread_mutex_init(&q->lock, NULL);
    pthread_cond_init(&q->ready, NULL);
    if (p)
        p->iocp = q;
    return q;
}

/* The key slot is 32 bits wide, as the caller declares it. */
int32_t GetQueuedCompletionStatus(void *handle, uint32_t *bytes, uint32_t *key, void **overlapped,
    uint32_t milliseconds)
{
    struct iocp *q = handle;
    if (!q) {
        errno = 6;
        return 0;
    }
    pthread_mutex_lock(&q->lock);
    /* An endless wait ends every 200 ms with WAIT_TIMEOUT: Mono waits at exit for a thread held
     * in native code, and the caller's loop goes back to managed code between waits. */
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_nsec += 200 * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    while (q->count == 0 && !q->closed)
        if (pthread_cond_timedwait(&q->ready, &q->lock, &until) != 0)
            break;
    if (q->count == 0) {
        pthread_mutex_unlock(&q->lock);
        *overlapped = NULL;
        errno = q->closed ? 735 /* ERROR_ABANDONED_WAIT_0 */ : 258 /* WAIT_TIMEOUT */;
        return 0;
    }
    struct completion c = q->queue[q->head];
    q->head = (q->head + 1) % 64;
    q->count--;
    pthread_mutex_unlock(&q->lock);
    *bytes = c.bytes;
    *key = 0;
    *overlapped = c.overlapped;
    return 1;
}

/* Handles are the port and the completion port; closing one wakes its waiters. Neither is freed,
 * since a listener may still be waiting on it. */
int32_t CloseHandle(void *handle)
{
    if (!handle)
        return 0;
    if (*(int *)handle == KIND_PORT) {
        struct port *p = handle;
        p->closed = 1;
        note("close port");
    } else if (*(int *)handle == KIND_IOCP) {
        struct iocp *q = handle;
        pthread_mutex_lock(&q->lock);
        q->closed = 1;
        pthread_cond_broadcast(&q->ready);
        pthread_mutex_unlock(&q->lock);
    }
    return 1;
}

void RtlZeroMemory(void *destination, size_t length)
{
    memset(destination, 0, length);
}

void RtlMoveMemory(void *destination, const void *source, size_t length)
{
    memmove(destination, source, length);
}

uint32_t QueryDosDeviceW(const wchar16 *name, wchar16 *target, uint32_t max)
{
    char n[256], device[512];
    narrow(name, n, sizeof n);
    if (!find_volume(n, 0, NULL, device)) {
        errno = 2; /* ERROR_FILE_NOT_FOUND */
        return 0;
    }
    if (strlen(device) + 2 > max) {
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    widen(device, target);
    target[strlen(device) + 1] = 0;
    return (uint32_t)strlen(device) + 2;
}

uint32_t GetLogicalDriveStringsW(uint32_t length, wchar16 *buffer)
{
    const char *list = getenv("FLTSTUB_VOLUMES");
    if (!list)
        list = "C:=\\Device\\HarddiskVolume1";
    char copy[1024], roots[1024] = "";
    size_t used = 0;
    snprintf(copy, sizeof copy, "%s", list);
    for (char *item = strtok(copy, ";"); item; item = strtok(NULL, ";")) {
        char *eq = strchr(item, '=');
        if (!eq)
            continue;
        *eq = 0;
        used += (size_t)snprintf(roots + used, sizeof roots - used, "%s\\", item) + 1;
    }
    if (used + 1 > length)
        return (uint32_t)used + 1;
    for (size_t i = 0; i < used; i++)
        buffer[i] = (wchar16)roots[i];
    buffer[used] = 0;
    return (uint32_t)used;
}

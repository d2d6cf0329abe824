/*
 * Stand-in for the Windows functions that FDMon and TraceEvent call (user32, ntdll, advapi32),
 * for Mono on Linux. Mono maps the DLL names to this library with <dllmap> (FDMon.exe.config and
 * Microsoft.Diagnostics.Tracing.TraceEvent.dll.config).
 *
 * OpenTraceW / ProcessTrace / CloseTrace are the ETW consumer for log files: they read the .etl
 * on-disk layout (buffers of WMI_BUFFER_HEADER + records; the first record of buffer 0 is the
 * EventTrace header event carrying TRACE_LOGFILE_HEADER) and deliver EVENT_RECORDs, oldest first.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_PROCESSTRACE_HANDLE ((uint64_t)-1)
#define ERROR_INVALID_HANDLE 6
#define ERROR_BAD_FORMAT 11
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_CANCELLED 1223

#define BUFFER_HEADER_SIZE 0x48
#define SYSTEM_HEADER_SIZE 0x20
#define EVENT_HEADER_SIZE 0x50
#define BUFFER_FLAG_COMPRESSED 0x40
#define BUFFER_TYPE_HEADER 4

/* EVENT_TRACE_LOGFILEW (64-bit layout) */
#define LOGFILE_SIZE 0x1C0
#define LF_LOG_FILE_NAME 0x000
#define LF_BUFFERS_READ 0x018
#define LF_LOGFILE_HEADER 0x078
#define LF_BUFFER_CALLBACK 0x190
#define LF_EVENT_CALLBACK 0x1A8
#define LF_CONTEXT 0x1B8
#define LOGFILE_HEADER_SIZE 0x118

/* EVENT_HEADER.Flags */
#define EVENT_HEADER_FLAG_EXTENDED_INFO 0x0001
#define EVENT_HEADER_FLAG_32_BIT_HEADER 0x0020
#define EVENT_HEADER_FLAG_64_BIT_HEADER 0x0040
#define EVENT_HEADER_FLAG_CLASSIC_HEADER 0x0100

typedef struct
{
    uint8_t header[EVENT_HEADER_SIZE];
    uint8_t processor_number;
    uint8_t alignment;
    uint16_t logger_id;
    uint16_t extended_data_count;
    uint16_t user_data_length;
    void *extended_data;
    void *user_data;
    void *user_context;
} event_record;

typedef struct
{
    uint16_t reserved1;
    uint16_t ext_type;
    uint16_t reserved2;
    uint16_t data_size;
    uint64_t data_ptr;
} extended_item;

typedef void (*event_callback)(event_record *record);
typedef int32_t (*buffer_callback)(void *logfile);

typedef struct
{
    const uint8_t *data;
    size_t size;
    size_t header_record;          /* offset of the EventTrace header event */
    int pointer_size;
    event_callback on_event;
    buffer_callback on_buffer;
    void *context;
    uint8_t logfile[LOGFILE_SIZE]; /* own copy handed to BufferCallback */
} trace;

/* One EVENT_HEADER record of the file, placed for the sort by timestamp. */
typedef struct
{
    int64_t timestamp;
    uint32_t buffer;               /* index into the file's buffer list, for BufferCallback */
    size_t buffer_offset;
    size_t sequence;               /* file order, to keep ties stable */
    size_t offset;
} pending_event;

static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;
static trace **handles;
static size_t handle_count;

static uint16_t u16(const uint8_t *p) { uint16_t v; memcpy(&v, p, 2); return v; }
static uint32_t u32(const uint8_t *p) { uint32_t v; memcpy(&v, p, 4); return v; }
static int64_t i64(const uint8_t *p) { int64_t v; memcpy(&v, p, 8); return v; }

/* user32 SetProcessDPIAware: scaling is the X server's here, so there is nothing to change. */
int32_t SetProcessDPIAware(void)
{
    return 1;
}

/* ntdll RtlGetVersion: Windows 10.0.19045, so that TraceEvent reads EVENT_RECORDs. The managed
 * RTL_OSVERSIONINFOEX is 0x94 bytes; only the version fields are written. */
int32_t RtlGetVersion(uint8_t *info)
{
    uint32_t values[4] = { 10, 0, 19045, 2 };
    memcpy(info + 4, values, sizeof values);
    return 0;
}

/* UTF-16 (2-byte units, as Mono passes LPWSTR) to UTF-8. */
static char *utf8_path(const uint16_t *name)
{
    size_t length = 0;
    while (name[length])
        length++;
    char *out = malloc(length * 3 + 1), *p = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = name[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && name[i + 1] >= 0xDC00 && name[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Size of the record at p (header included, padding not), or 0 when no record starts there. */
static size_t record_size(const uint8_t *p, size_t room)
{
    if (room < 8)
        return 0;
    switch (p[2])
    {
    case 0x01: case 0x02: case 0x03: case 0x04: case 0x10: case 0x11:
        return u16(p + 4);
    case 0x0A: case 0x14: case 0x12: case 0x13:
        return u16(p);
    default:
        return 0;
    }
}

/* Checks buffer 0 and its header event; fills the TRACE_LOGFILE_HEADER of the caller. */
static int read_header(trace *t, uint8_t *logfile_header)
{
    const uint8_t *b = t->data;
    if (t->size < BUFFER_HEADER_SIZE + SYSTEM_HEADER_SIZE + 0x110 || u16(b + 0x36) != BUFFER_TYPE_HEADER
        || u32(b) < BUFFER_HEADER_SIZE || u32(b) > t->size)
        return 0;
    const uint8_t *r = b + BUFFER_HEADER_SIZE;
    size_t size = record_size(r, u32(b) - BUFFER_HEADER_SIZE);
    if ((r[2] != 0x01 && r[2] != 0x02) || u16(r + 6) != 0 || size > u32(b) - BUFFER_HEADER_SIZE)
        return 0;
    t->pointer_size = r[2] == 0x02 ? 8 : 4;
    if (size < SYSTEM_HEADER_SIZE + (t->pointer_size == 8 ? 0x118u : 0x110u))
        return 0;
    t->header_record = BUFFER_HEADER_SIZE;
    const uint8_t *payload = r + SYSTEM_HEADER_SIZE;
    memset(logfile_header, 0, LOGFILE_HEADER_SIZE);
    if (t->pointer_size == 8)
    {
        memcpy(logfile_header, payload, LOGFILE_HEADER_SIZE);
        memset(logfile_header + 0x38, 0, 16); /* the name pointers mean nothing on disk */
    }
    else
    {
        memcpy(logfile_header, payload, 0x38);
        memcpy(logfile_header + 0x48, payload + 0x40, 0xAC);  /* TIME_ZONE_INFORMATION */
        memcpy(logfile_header + 0xF8, payload + 0xF0, 0x20);  /* BootTime .. BuffersLost */
    }
    return 1;
}

static trace *find_trace(uint64_t handle)
{
    pthread_mutex_lock(&handles_lock);
    trace *t = handle >= 1 && handle <= handle_count ? handles[handle - 1] : NULL;
    pthread_mutex_unlock(&handles_lock);
    return t;
}

static void close_file(trace *t)
{
    if (t->data)
        munmap((void *)t->data, t->size);
    free(t);
}

uint64_t OpenTraceW(uint8_t *logfile)
{
    uint16_t *name;
    memcpy(&name, logfile + LF_LOG_FILE_NAME, sizeof name);
    char *path = name ? utf8_path(name) : NULL;
    if (!path)
    {
        errno = name ? ERROR_NOT_ENOUGH_MEMORY : ERROR_INVALID_HANDLE;
        return INVALID_PROCESSTRACE_HANDLE;
    }
    int fd = open(path, O_RDONLY);
    free(path);
    if (fd < 0)
    {
        errno = errno == ENOENT || errno == ENOTDIR ? 2 : errno == EACCES ? 5 : 2;
        return INVALID_PROCESSTRACE_HANDLE;
    }
    struct stat st;
    trace *t = calloc(1, sizeof *t);
    int ok = t && fstat(fd, &st) == 0 && st.st_size > 0;
    if (ok)
    {
        t->size = (size_t)st.st_size;
        void *map = mmap(NULL, t->size, PROT_READ, MAP_PRIVATE, fd, 0);
        t->data = map == MAP_FAILED ? NULL : map;
        ok = t->data && read_header(t, logfile + LF_LOGFILE_HEADER);
    }
    close(fd);
    if (!ok)
    {
        if (t)
            close_file(t);
        errno = ERROR_BAD_FORMAT;
        return INVALID_PROCESSTRACE_HANDLE;
    }

    memcpy(&t->on_buffer, logfile + LF_BUFFER_CALLBACK, sizeof t->on_buffer);
    memcpy(&t->on_event, logfile + LF_EVENT_CALLBACK, sizeof t->on_event);
    memcpy(&t->context, logfile + LF_CONTEXT, sizeof t->context);
    memcpy(t->logfile, logfile, LOGFILE_SIZE);

    pthread_mutex_lock(&handles_lock);
    trace **grown = realloc(handles, (handle_count + 1) * sizeof *handles);
    uint64_t handle = INVALID_PROCESSTRACE_HANDLE;
    if (grown)
    {
        handles = grown;
        handles[handle_count++] = t;
        handle = handle_count;
    }
    pthread_mutex_unlock(&handles_lock);
    if (!grown)
    {
        close_file(t);
        errno = ERROR_NOT_ENOUGH_MEMORY;
    }
    return handle;
}

int32_t CloseTrace(uint64_t handle)
{
    pthread_mutex_lock(&handles_lock);
    trace *t = handle >= 1 && handle <= handle_count ? handles[handle - 1] : NULL;
    if (t)
        handles[handle - 1] = NULL;
    pthread_mutex_unlock(&handles_lock);
    if (!t)
        return ERROR_INVALID_HANDLE;
    close_file(t);
    return 0;
}

/* The header event as Windows delivers it: EventTrace provider, opcode 0, a classic header. */
static void deliver_header(trace *t)
{
    static const uint8_t event_trace_guid[16] = {
        0x00, 0xd9, 0xfd, 0x68, 0x3e, 0x4a, 0xd1, 0x11, 0x84, 0xf4, 0x00, 0x00, 0xf8, 0x04, 0x64, 0xe3 };
    const uint8_t *r = t->data + t->header_record;
    uint16_t size = u16(r + 4), flags = EVENT_HEADER_FLAG_CLASSIC_HEADER
        | (t->pointer_size == 8 ? EVENT_HEADER_FLAG_64_BIT_HEADER : EVENT_HEADER_FLAG_32_BIT_HEADER);
    event_record e;
    memset(&e, 0, sizeof e);
    memcpy(e.header, &size, 2);
    memcpy(e.header + 0x04, &flags, 2);
    memcpy(e.header + 0x08, r + 0x08, 8);            /* ThreadId, ProcessId */
    memcpy(e.header + 0x10, r + 0x10, 8);            /* TimeStamp = SystemTime */
    memcpy(e.header + 0x18, event_trace_guid, 16);
    e.header[0x2A] = (uint8_t)u16(r);                /* Version */
    e.header[0x2D] = (uint8_t)u16(r + 6);            /* Opcode = HookId & 0xFF */
    memcpy(e.header + 0x38, r + 0x18, 8);            /* KernelTime, UserTime */
    e.processor_number = t->data[0x28];
    e.logger_id = u16(t->data + 0x2A);
    e.user_data_length = (uint16_t)(size - SYSTEM_HEADER_SIZE);
    e.user_data = (void *)(r + SYSTEM_HEADER_SIZE);
    e.user_context = t->context;
    t->on_event(&e);
}

/* An EVENT_HEADER record as Windows delivers it: header type cleared, pointer-size flag added,
 * extended items laid out as EVENT_HEADER_EXTENDED_DATA_ITEMs. */
static void deliver_event(trace *t, const pending_event *p)
{
    const uint8_t *r = t->data + p->offset, *buffer = t->data + p->buffer_offset;
    uint16_t size = u16(r), flags = u16(r + 4);
    event_record e;
    extended_item items[16];
    memset(&e, 0, sizeof e);
    memcpy(e.header, r, EVENT_HEADER_SIZE);
    e.header[2] = e.header[3] = 0;
    flags |= r[2] == 0x13 ? EVENT_HEADER_FLAG_64_BIT_HEADER : EVENT_HEADER_FLAG_32_BIT_HEADER;
    memcpy(e.header + 4, &flags, 2);
    size_t at = EVENT_HEADER_SIZE;
    while ((flags & EVENT_HEADER_FLAG_EXTENDED_INFO) && at + 8 <= size && e.extended_data_count < 16)
    {
        extended_item *item = &items[e.extended_data_count++];
        memcpy(item, r + at, 8);
        item->data_ptr = (uint64_t)(uintptr_t)(r + at + 8);
        at += u16(r + at) < 8 ? 8 : u16(r + at);
        if (!(item->reserved2 & 1))
            break;
    }
    if (at > size)
        at = size;
    e.processor_number = buffer[0x28];
    e.logger_id = u16(buffer + 0x2A);
    e.extended_data = e.extended_data_count ? items : NULL;
    e.user_data_length = (uint16_t)(size - at);
    e.user_data = (void *)(r + at);
    e.user_context = t->context;
    t->on_event(&e);
}

static int compare_events(const void *a, const void *b)
{
    const pending_event *x = a, *y = b;
    if (x->timestamp != y->timestamp)
        return x->timestamp < y->timestamp ? -1 : 1;
    return x->sequence < y->sequence ? -1 : x->sequence > y->sequence;
}

/* Lists a file's EVENT_HEADER records; counts each buffer's records in remaining[]. */
static int list_events(trace *t, pending_event **events, size_t *count, size_t *capacity,
                       size_t **remaining, size_t *remaining_count)
{
    for (size_t off = 0; off + BUFFER_HEADER_SIZE <= t->size;)
    {
        const uint8_t *b = t->data + off;
        size_t buffer_size = u32(b), saved = u32(b + 4);
        if (buffer_size < BUFFER_HEADER_SIZE || off + buffer_size > t->size)
            break;
        if (u16(b + 0x34) & BUFFER_FLAG_COMPRESSED)
            return ERROR_BAD_FORMAT;
        if (saved > buffer_size)
            saved = buffer_size;
        size_t *grown = realloc(*remaining, (*remaining_count + 1) * sizeof **remaining);
        if (!grown)
            return ERROR_NOT_ENOUGH_MEMORY;
        *remaining = grown;
        (*remaining)[*remaining_count] = 0;
        for (size_t at = off + BUFFER_HEADER_SIZE; at < off + saved;)
        {
            size_t size = record_size(t->data + at, off + saved - at);
            if (size < 8 || at + size > off + saved)
                break;
            uint8_t type = t->data[at + 2];
            if ((type == 0x12 || type == 0x13) && size >= EVENT_HEADER_SIZE)
            {
                if (*count == *capacity)
                {
                    size_t more = *capacity ? *capacity * 2 : 1024;
                    pending_event *bigger = realloc(*events, more * sizeof **events);
                    if (!bigger)
                        return ERROR_NOT_ENOUGH_MEMORY;
                    *events = bigger;
                    *capacity = more;
                }
                pending_event *p = &(*events)[(*count)++];
                p->timestamp = i64(t->data + at + 0x10);
                p->buffer = (uint32_t)*remaining_count;
                p->buffer_offset = off;
                p->sequence = *count;
                p->offset = at;
                (*remaining)[*remaining_count]++;
            }
            at += (size + 7) & ~(size_t)7;
        }
        (*remaining_count)++;
        off += buffer_size;
    }
    return 0;
}

static int buffer_done(trace *t)
{
    uint32_t read = u32(t->logfile + LF_BUFFERS_READ) + 1;
    memcpy(t->logfile + LF_BUFFERS_READ, &read, 4);
    return t->on_buffer == NULL || t->on_buffer(t->logfile) != 0;
}

/* TraceEvent hands one file's handle at a time. */
int32_t ProcessTrace(uint64_t *handle_array, uint32_t handle_count_in, void *start_time, void *end_time)
{
    (void)start_time;
    (void)end_time;
    trace *t = handle_array && handle_count_in > 0 ? find_trace(handle_array[0]) : NULL;
    if (!t || !t->on_event)
        return ERROR_INVALID_HANDLE;
    size_t *remaining = NULL, buffer_count = 0;
    pending_event *events = NULL;
    size_t count = 0, capacity = 0;
    int32_t result = list_events(t, &events, &count, &capacity, &remaining, &buffer_count);
    if (result == 0 && count > 1)
        qsort(events, count, sizeof *events, compare_events);

    /* The header event first, then every event by time; a buffer is reported done once its last
     * event has been delivered. */
    if (result == 0)
    {
        deliver_header(t);
        if (!buffer_done(t))
            result = ERROR_CANCELLED;
    }
    for (size_t n = 0; result == 0 && n < count; n++)
    {
        deliver_event(t, &events[n]);
        if (--remaining[events[n].buffer] == 0 && !buffer_done(t))
            result = ERROR_CANCELLED;
    }

    free(remaining);
    free(events);
    return result;
}

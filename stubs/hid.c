/* Stand-in for Windows' HID stack (setupapi.dll, hid.dll, kernel32.dll) and the devices it reports,
   so that SELNOZO runs under Mono. Built as libhid.so, with libsetupapi.so and libkernel32.so
   linked to it. The devices are read from the file named by HID_DEVICES, one a line, tab-separated:
   path, vendor id, product id, version number (hex), feature report length, product, manufacturer. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define INVALID_HANDLE_VALUE ((void *)-1)
#define HIDP_STATUS_SUCCESS 0x00110000
#define HIDP_STATUS_INVALID_PREPARSED_DATA 0xC0110001

struct device
{
    char path[512], product[256], manufacturer[256];
    unsigned vid, pid, version, feature;
    struct device *next;    /* next open handle */
};

struct set
{
    int count;
    struct device *devices;
};

struct interface_data
{
    uint32_t size;
    unsigned char guid[16];
    uint32_t flags;
    uintptr_t reserved;     /* index of the device in its set */
};

struct attributes
{
    uint32_t size;
    uint16_t vid, pid, version;
};

struct caps
{
    uint16_t usage, usage_page, input_length, output_length, feature_length;
    uint16_t rest[27];
};

static struct device *opened;

static struct device *ReadDevices(int *count)
{
    const char *name = getenv("HID_DEVICES");
    FILE *file = name ? fopen(name, "r") : NULL;
    struct device *devices = NULL, d;
    char line[2048];

    *count = 0;
    while (file && fgets(line, sizeof line, file))
    {
        memset(&d, 0, sizeof d);
        if (sscanf(line, "%511[^\t]\t%x\t%x\t%x\t%u\t%255[^\t\r\n]\t%255[^\t\r\n]", d.path, &d.vid, &d.pid,
                &d.version, &d.feature, d.product, d.manufacturer) < 5)
            continue;
        devices = realloc(devices, (*count + 1) * sizeof d);
        devices[(*count)++] = d;
    }
    if (file)
        fclose(file);
    return devices;
}

/* the link that points at an open handle, or the list's end */
static struct device **Link(void *handle)
{
    struct device **p;

    for (p = &opened; *p && *p != handle; p = &(*p)->next)
        ;
    return p;
}

static struct device *Opened(void *handle)
{
    return *Link(handle);
}

/* UTF-8 to UTF-16LE, NUL-terminated within length bytes */
static int WideString(const char *text, void *buffer, uint32_t length)
{
    const unsigned char *s = (const unsigned char *)text;
    uint16_t *out = buffer;
    uint32_t n = 0, c;

    if (length < 2)
        return 0;
    while (*s && (n + 2) * 2 <= length)
    {
        if (*s < 0x80)
            c = *s++;
        else if (*s < 0xE0 && s[1])
            c = (*s & 0x1F) << 6 | (s[1] & 0x3F), s += 2;
        else if (s[1] && s[2])
            c = (*s & 0x0F) << 12 | (s[1] & 0x3F) << 6 | (s[2] & 0x3F), s += 3;
        else
            break;
        out[n++] = (uint16_t)c;
    }
    out[n] = 0;
    return 1;
}

void *SetupDiGetClassDevs(const void *guid, const char *enumerator, void *parent, uint32_t flags)
{
    struct set *set = malloc(sizeof *set);

    set->devices = ReadDevices(&set->count);
    return set;
}

int SetupDiEnumDeviceInterfaces(struct set *set, void *info, const void *guid, uint32_t index,
    struct interface_data *data)
{
    if (index >= (uint32_t)set->count)
        return 0;
    memcpy(data->guid, guid, 16);
    data->flags = 1;
    data->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(struct set *set, struct interface_data *data, void *detail,
    uint32_t size, uint32_t *required, void *info)
{
    const char *path;
    uint32_t need;

    if (data->reserved >= (uintptr_t)set->count)
        return 0;
    path = set->devices[data->reserved].path;
    need = 4 + strlen(path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need)
        return 0;
    memcpy((char *)detail + 4, path, need - 4);
    return 1;
}

int SetupDiDestroyDeviceInfoList(struct set *set)
{
    free(set->devices);
    free(set);
    return 1;
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
    uint32_t flags, void *template)
{
    int count, i;
    struct device *devices = ReadDevices(&count), *d = NULL;

    for (i = 0; i < count && !d; i++)
        if (strcmp(devices[i].path, name) == 0)
        {
            d = malloc(sizeof *d);
            *d = devices[i];
            d->next = opened;
            opened = d;
        }
    free(devices);
    return d ? d : INVALID_HANDLE_VALUE;
}

int CloseHandle(void *handle)
{
    struct device **p = Link(handle);

    if (!*p)
        return 0;
    *p = ((struct device *)handle)->next;
    free(handle);
    return 1;
}

int HidD_GetAttributes(void *handle, struct attributes *attributes)
{
    struct device *d = Opened(handle);

    if (!d)
        return 0;
    attributes->size = sizeof *attributes;
    attributes->vid = d->vid;
    attributes->pid = d->pid;
    attributes->version = d->version;
    return 1;
}

/* the preparsed data is the open device itself */
int HidD_GetPreparsedData(void *handle, void **data)
{
    *data = Opened(handle);
    return *data != NULL;
}

int HidD_FreePreparsedData(void *data)
{
    return Opened(data) != NULL;
}

uint32_t HidP_GetCaps(void *data, struct caps *caps)
{
    struct device *d = Opened(data);

    if (!d)
        return HIDP_STATUS_INVALID_PREPARSED_DATA;
    memset(caps, 0, sizeof *caps);
    caps->feature_length = d->feature;
    return HIDP_STATUS_SUCCESS;
}

int HidD_GetProductString(void *handle, void *buffer, uint32_t length)
{
    struct device *d = Opened(handle);

    return d && WideString(d->product, buffer, length);
}

int HidD_GetManufacturerString(void *handle, void *buffer, uint32_t length)
{
    struct device *d = Opened(handle);

    return d && WideString(d->manufacturer, buffer, length);
}

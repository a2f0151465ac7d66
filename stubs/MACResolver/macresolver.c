/*
 * Stands in for MACResolver.dll, the product's native MAC lookup that Ellavan.Spa.Core
 * (MacAddressProvider) and the Spa service P/Invoke; mapped by Mono's dllmap.
 *
 * ResolveMAC(host, out mac) looks the IPv4 address up in the machine's ARP table
 * (/proc/net/arp, or the file MACRESOLVER_ARP_FILE names, in the same layout) and returns the
 * hardware address as "XX-XX-XX-XX-XX-XX" with S_OK; an address that is not there (or has no
 * complete entry) gives ERROR_NOT_FOUND as an HRESULT, a missing argument E_INVALIDARG.
 * Strings are BSTRs as Mono marshals them: UTF-16 text preceded by its byte length.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define HRESULT_ERROR_NOT_FOUND ((int32_t)0x80070490)
#define HRESULT_FILE_NOT_FOUND ((int32_t)0x80070002)

static uint16_t *alloc_bstr(const char *text)
{
    size_t n = strlen(text);
    unsigned char *block = malloc(4 + (n + 1) * 2);
    if (!block)
        return NULL;
    *(uint32_t *)block = (uint32_t)(n * 2);
    uint16_t *chars = (uint16_t *)(block + 4);
    for (size_t i = 0; i < n; i++)
        chars[i] = (unsigned char)text[i];
    chars[n] = 0;
    return chars;
}

/* The BSTR's text as ASCII (other characters become '?'); 0 where it does not fit. */
static int bstr_to_ascii(const uint16_t *bstr, char *out, size_t size)
{
    if (!bstr)
        return 0;
    uint32_t bytes = *(const uint32_t *)((const unsigned char *)bstr - 4);
    size_t n = bytes / 2;
    if (n + 1 > size)
        return 0;
    for (size_t i = 0; i < n; i++)
        out[i] = bstr[i] < 128 ? (char)bstr[i] : '?';
    out[n] = 0;
    return 1;
}

EXPORT int32_t ResolveMAC(const uint16_t *host, uint16_t **mac)
{
    char ip[64];
    if (!mac)
        return E_INVALIDARG;
    *mac = NULL;
    if (!bstr_to_ascii(host, ip, sizeof ip) || ip[0] == 0)
        return E_INVALIDARG;

    const char *path = getenv("MACRESOLVER_ARP_FILE");
    FILE *f = fopen(path && *path ? path : "/proc/net/arp", "r");
    if (!f)
        return HRESULT_FILE_NOT_FOUND;

    char line[512];
    int32_t rc = HRESULT_ERROR_NOT_FOUND;
    if (fgets(line, sizeof line, f)) /* header */
    {
        while (fgets(line, sizeof line, f))
        {
            char addr[64], hwtype[16], flags[16], hw[64];
            if (sscanf(line, "%63s %15s %15s %63s", addr, hwtype, flags, hw) != 4)
                continue;
            if (strcmp(addr, ip) != 0)
                continue;
            unsigned int b[6];
            if (strtoul(flags, NULL, 16) == 0 ||
                sscanf(hw, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6 ||
                (b[0] | b[1] | b[2] | b[3] | b[4] | b[5]) == 0)
                break;
            char text[32];
            snprintf(text, sizeof text, "%02X-%02X-%02X-%02X-%02X-%02X", b[0], b[1], b[2], b[3], b[4], b[5]);
            *mac = alloc_bstr(text);
            rc = *mac ? S_OK : E_OUTOFMEMORY;
            break;
        }
    }
    fclose(f);
    return rc;
}

/* The lookup keeps nothing between calls. */
EXPORT void Cleanup(void)
{
}

/* Stand-in for kernel32.dll's GetPrivateProfileStringW, built as libkernel32.so and loaded with
 * LD_PRELOAD so that Mono finds it (see README). It reads a UTF-16LE ini such as the one the
 * engine stand-in writes; a missing file, section or key gives the default, and a value longer
 * than the buffer is cut to size - 1 characters. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t wchar;

static int same(const wchar *a, size_t length, const wchar *b)
{
    size_t i = 0;
    for (; i < length && b[i]; i++) {
        wchar x = a[i] >= 'A' && a[i] <= 'Z' ? a[i] + 32 : a[i], y = b[i] >= 'A' && b[i] <= 'Z' ? b[i] + 32 : b[i];
        if (x != y) return 0;
    }
    return i == length && !b[i];
}

static void trim(const wchar **start, const wchar **end)
{
    while (*start < *end && (**start == ' ' || **start == '\t')) (*start)++;
    while (*end > *start && ((*end)[-1] == ' ' || (*end)[-1] == '\t' || (*end)[-1] == '\r')) (*end)--;
}

static uint32_t copy(wchar *result, uint32_t size, const wchar *from, const wchar *to)
{
    uint32_t n = 0;
    if (!size) return 0;
    for (; from + n < to && n + 1 < size; n++) result[n] = from[n];
    result[n] = 0;
    return n;
}

uint32_t GetPrivateProfileStringW(const wchar *section, const wchar *key, const wchar *fallback, wchar *result, uint32_t size, const wchar *path)
{
    const wchar *end = fallback;
    while (end && *end) end++;
    char name[4096];
    size_t n = 0;
    /* The path arrives as UTF-16 and is opened as UTF-8. */
    for (const wchar *c = path; *c && n + 4 < sizeof name; c++) {
        uint32_t u = *c;
        if (u >= 0xD800 && u < 0xDC00 && c[1] >= 0xDC00 && c[1] < 0xE000) { u = 0x10000 + ((u - 0xD800) << 10) + (c[1] - 0xDC00); c++; }
        if (u < 0x80) name[n++] = u;
        else if (u < 0x800) { name[n++] = 0xC0 | u >> 6; name[n++] = 0x80 | (u & 63); }
        else if (u < 0x10000) { name[n++] = 0xE0 | u >> 12; name[n++] = 0x80 | (u >> 6 & 63); name[n++] = 0x80 | (u & 63); }
        else { name[n++] = 0xF0 | u >> 18; name[n++] = 0x80 | (u >> 12 & 63); name[n++] = 0x80 | (u >> 6 & 63); name[n++] = 0x80 | (u & 63); }
    }
    name[n] = 0;
    FILE *file = fopen(name, "rb");
    if (!file) return copy(result, size, fallback, end);
    fseek(file, 0, SEEK_END);
    long bytes = ftell(file);
    rewind(file);
    wchar *text = malloc(bytes + 2);
    size_t units = fread(text, 2, bytes / 2, file);
    fclose(file);
    const wchar *line = text + (units && text[0] == 0xFEFF), *last = text + units;
    int active = 0;
    uint32_t copied = (uint32_t)-1;
    while (line < last && copied == (uint32_t)-1) {
        const wchar *stop = line;
        while (stop < last && *stop != '\n') stop++;
        const wchar *from = line, *to = stop;
        trim(&from, &to);
        if (from < to && *from == '[' && to[-1] == ']') active = same(from + 1, to - from - 2, section);
        else if (active) {
            const wchar *equal = from;
            while (equal < to && *equal != '=') equal++;
            const wchar *value = equal + 1, *keyEnd = equal;
            trim(&from, &keyEnd);
            if (equal < to && same(from, keyEnd - from, key)) { trim(&value, &to); copied = copy(result, size, value, to); }
        }
        line = stop + 1;
    }
    free(text);
    return copied != (uint32_t)-1 ? copied : copy(result, size, fallback, end);
}

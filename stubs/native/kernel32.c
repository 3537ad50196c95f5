/* Stand-in for the two INI calls of the Windows kernel32.dll that IniFile imports:
 * GetPrivateProfileString and WritePrivateProfileString on real INI files.
 * Sections and keys match without regard to case; a backslash in the path is read as '/'. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static void unix_path(const char *in, char *out, size_t size)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < size; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Reads the whole file; NULL when it cannot be opened. */
static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    long len;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(len + 1);
    len = (long)fread(buf, 1, len, f);
    buf[len] = 0;
    fclose(f);
    return buf;
}

/* Is line a "[section]" header, and is it the one asked for? */
static int section_of(char *line, const char *section, int *matches)
{
    char *s = trim(line), *close;
    if (*s != '[' || !(close = strchr(s, ']'))) return 0;
    *close = 0;
    *matches = strcasecmp(trim(s + 1), section) == 0;
    return 1;
}

/* Is line "key=value" for the key asked for? Sets value when it is. */
static int key_of(char *line, const char *key, char **value)
{
    char *eq = strchr(line, '=');
    if (!eq) return 0;
    *eq = 0;
    if (strcasecmp(trim(line), key) != 0) return 0;
    *value = trim(eq + 1);
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char path[4096], *text, *line, *next, *value = NULL;
    int in_section = 0, n;
    unix_path(filePath, path, sizeof path);
    text = read_all(path);
    for (line = text; line && !value; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        if (!section_of(line, section, &in_section) && in_section)
            key_of(line, key, &value);
    }
    if (!value) value = (char *)(def ? def : "");
    n = (int)strlen(value);
    if (n > size - 1) n = size - 1;
    memcpy(retVal, value, n);
    retVal[n] = 0;
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    char path[4096], *text, *line, *next, *copy, *value;
    int in_section = 0, section_seen = 0, written = 0;
    FILE *out;
    unix_path(filePath, path, sizeof path);
    text = read_all(path);
    if (!(out = fopen(path, "wb"))) { free(text); return 0; }
    for (line = text; line && *line; line = next) {
        int was_in = in_section, header;
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        copy = strdup(line);
        header = section_of(copy, section, &in_section);
        strcpy(copy, line);
        if (header && was_in && !written) {            /* leaving the section: add the key */
            fprintf(out, "%s=%s\n", key, val);
            written = 1;
        }
        if (!header && in_section && !written && key_of(copy, key, &value)) {
            fprintf(out, "%s=%s\n", key, val);          /* the key's line, replaced */
            written = 1;
        } else {
            fprintf(out, "%s\n", line);
        }
        section_seen |= header && in_section;
        free(copy);
    }
    if (!written) {
        if (!section_seen) fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);
    free(text);
    return 1;
}

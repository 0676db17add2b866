// Stand-in for the Windows kernel32 private-profile functions that src/Helpers/IO/IniFile.cs
// imports, for running under Mono off Windows; preloaded with LD_PRELOAD. Each call reads or
// writes the INI file named by its last argument. The W functions take UTF-16 strings, the A
// functions and the file itself UTF-8.
#define _GNU_SOURCE
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

typedef struct
{
    char **line;
    int count;
} Lines;

// converts between UTF-16 and UTF-8; len is in bytes, the result ends in a two-byte NUL
static char *convert(const char *to, const char *from, const char *in, size_t len)
{
    size_t cap = len * 2 + 2, left = cap - 2;
    char *out = calloc(cap, 1), *o = out, *i = (char *)in;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &i, &len, &o, &left);
    iconv_close(cd);
    return out;
}

static char *toUtf8(const wchar16 *w)
{
    size_t n = 0;
    if (w == NULL) return NULL;
    while (w[n]) n++;
    return convert("UTF-8", "UTF-16LE", (const char *)w, n * 2);
}

static char *trim(char *s)
{
    size_t n;
    while (*s == ' ' || *s == '\t') s++;
    n = strlen(s);
    while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\t')) s[--n] = 0;
    return s;
}

static void load(const char *file, Lines *l)
{
    FILE *f = fopen(file, "r");
    char *buf = NULL;
    size_t cap = 0;
    ssize_t n;
    l->line = NULL;
    l->count = 0;
    if (f == NULL) return;
    while ((n = getline(&buf, &cap, f)) >= 0)
    {
        while (n > 0 && (buf[n - 1] == '\n' || buf[n - 1] == '\r')) buf[--n] = 0;
        l->line = realloc(l->line, sizeof(char *) * (l->count + 1));
        l->line[l->count++] = strdup(buf);
    }
    free(buf);
    fclose(f);
}

static int save(const char *file, Lines *l)
{
    FILE *f = fopen(file, "w");
    if (f == NULL) return 0;
    for (int i = 0; i < l->count; i++) fprintf(f, "%s\n", l->line[i]);
    return fclose(f) == 0;
}

static void release(Lines *l)
{
    for (int i = 0; i < l->count; i++) free(l->line[i]);
    free(l->line);
}

static void insert(Lines *l, int at, char *text)
{
    l->line = realloc(l->line, sizeof(char *) * (l->count + 1));
    memmove(l->line + at + 1, l->line + at, sizeof(char *) * (l->count - at));
    l->line[at] = text;
    l->count++;
}

static void removeLines(Lines *l, int from, int to)
{
    for (int i = from; i < to; i++) free(l->line[i]);
    memmove(l->line + from, l->line + to, sizeof(char *) * (l->count - to));
    l->count -= to - from;
}

// the name of a [section] line in a malloc'ed copy, or NULL for any other line
static char *header(const char *line)
{
    char *copy = strdup(line), *s = trim(copy), *end = strchr(s, ']'), *name = NULL;
    if (*s == '[' && end != NULL)
    {
        *end = 0;
        name = strdup(trim(s + 1));
    }
    free(copy);
    return name;
}

// splits an entry line into a trimmed key and value in a malloc'ed copy; NULL for blank lines,
// comments and section lines
static char *entry(const char *line, char **key, char **value)
{
    char *copy = strdup(line), *s = trim(copy), *eq = strchr(s, '=');
    if (*s == 0 || *s == ';' || *s == '[')
    {
        free(copy);
        return NULL;
    }
    *value = "";
    if (eq != NULL)
    {
        *eq = 0;
        *value = trim(eq + 1);
    }
    *key = trim(s);
    return copy;
}

static int findSection(Lines *l, const char *section)
{
    for (int i = 0; i < l->count; i++)
    {
        char *name = header(l->line[i]);
        int found = name != NULL && strcasecmp(name, section) == 0;
        free(name);
        if (found) return i;
    }
    return -1;
}

static int sectionEnd(Lines *l, int start)
{
    int i;
    for (i = start + 1; i < l->count; i++)
    {
        char *name = header(l->line[i]);
        int found = name != NULL;
        free(name);
        if (found) break;
    }
    return i;
}

// the line of key in the section that starts at start; its value is copied into *value if asked
static int findKey(Lines *l, int start, const char *key, char **value)
{
    int end = sectionEnd(l, start);
    for (int i = start + 1; i < end; i++)
    {
        char *k, *v, *copy = entry(l->line[i], &k, &v);
        int found = copy != NULL && strcasecmp(k, key) == 0;
        if (found && value != NULL) *value = strdup(v);
        free(copy);
        if (found) return i;
    }
    return -1;
}

// adds text and its NUL to a double-NUL list unless it no longer fits
static int append(char *buffer, int size, int at, const char *text)
{
    int n = strlen(text);
    if (at + n + 2 > size) return at;
    memcpy(buffer + at, text, n + 1);
    return at + n + 1;
}

int GetPrivateProfileStringW(const wchar16 *wsection, const wchar16 *wkey, const wchar16 *wdefault,
                             wchar16 *buffer, int size, const wchar16 *wfile)
{
    char *section = toUtf8(wsection), *key = toUtf8(wkey), *file = toUtf8(wfile);
    char *value = NULL, *text;
    int s, n = 0;
    Lines l;
    load(file, &l);
    s = findSection(&l, section);
    if (s < 0 || findKey(&l, s, key, &value) < 0) value = toUtf8(wdefault);
    text = convert("UTF-16LE", "UTF-8", value ? value : "", value ? strlen(value) : 0);
    for (const wchar16 *w = (const wchar16 *)text; n < size - 1 && w[n]; n++) buffer[n] = w[n];
    if (size > 0) buffer[n] = 0;
    free(text);
    free(value);
    release(&l);
    free(section);
    free(key);
    free(file);
    return n;
}

long WritePrivateProfileStringW(const wchar16 *wsection, const wchar16 *wkey, const wchar16 *wvalue,
                                const wchar16 *wfile)
{
    char *section = toUtf8(wsection), *key = toUtf8(wkey), *value = toUtf8(wvalue), *file = toUtf8(wfile);
    int s, k, ok = 1;
    Lines l;
    load(file, &l);
    s = findSection(&l, section);
    if (key == NULL)
    {
        // a NULL key deletes the whole section
        if (s >= 0)
        {
            removeLines(&l, s, sectionEnd(&l, s));
            ok = save(file, &l);
        }
    }
    else if (s >= 0 && (k = findKey(&l, s, key, NULL)) >= 0)
    {
        // a NULL value deletes the key
        if (value == NULL) removeLines(&l, k, k + 1);
        else
        {
            free(l.line[k]);
            asprintf(&l.line[k], "%s=%s", key, value);
        }
        ok = save(file, &l);
    }
    else if (value != NULL)
    {
        char *line;
        if (s < 0)
        {
            asprintf(&line, "[%s]", section);
            insert(&l, l.count, line);
            s = l.count - 1;
        }
        // after the section's last non-blank line
        for (k = sectionEnd(&l, s); k - 1 > s && strspn(l.line[k - 1], " \t") == strlen(l.line[k - 1]); k--);
        asprintf(&line, "%s=%s", key, value);
        insert(&l, k, line);
        ok = save(file, &l);
    }
    release(&l);
    free(section);
    free(key);
    free(value);
    free(file);
    return ok;
}

int GetPrivateProfileSectionNamesA(char *buffer, int size, const char *file)
{
    int at = 0;
    Lines l;
    load(file, &l);
    for (int i = 0; i < l.count; i++)
    {
        char *name = header(l.line[i]);
        if (name != NULL) at = append(buffer, size, at, name);
        free(name);
    }
    if (size > 0) buffer[at] = 0;
    release(&l);
    return at;
}

int GetPrivateProfileSectionA(const char *section, char *buffer, int size, const char *file)
{
    int s, end, at = 0;
    Lines l;
    load(file, &l);
    s = findSection(&l, section);
    end = s < 0 ? s : sectionEnd(&l, s);
    for (int i = s + 1; i < end; i++)
    {
        char *k, *v, *copy = entry(l.line[i], &k, &v), *text;
        if (copy == NULL) continue;
        asprintf(&text, "%s=%s", k, v);
        at = append(buffer, size, at, text);
        free(text);
        free(copy);
    }
    if (size > 0) buffer[at] = 0;
    release(&l);
    return at;
}

/*
 * Stand-in for kernel32's INI calls on Linux (GetPrivateProfileString, GetPrivateProfileStringA),
 * built by InstallWCore.csproj as libkernel32.so beside the program so DriverInfo's DllImports
 * find it. It reads the INI file for real: a null section gives every section name, a null key
 * every key name of the section (each ended by a NUL, the list by one more), otherwise the key's
 * value (quotes around it dropped) or the default. Names are compared ignoring case, lines
 * starting with ';' are comments, a missing file gives the default or an empty list, and '\' in
 * the file's path is a path separator.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Adds one name and its NUL to the list, leaving room for the list's last NUL. */
static unsigned int add_name(char *buf, unsigned int len, int size, const char *name)
{
    size_t n = strlen(name);
    if (len + n + 2 > (size_t)size) return len;
    memcpy(buf + len, name, n + 1);
    return len + (unsigned int)n + 1;
}

static unsigned int read_profile(const char *section, const char *key, const char *def,
                                 char *buf, int size, const char *path)
{
    char file[4096], line[4096];
    const char *value = def ? def : "";
    unsigned int len = 0;
    int in_section = 0;
    FILE *f;
    char *p;

    if (size < 2) return 0;
    snprintf(file, sizeof file, "%s", path ? path : "");
    for (p = file; *p; p++) if (*p == '\\') *p = '/';
    f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f))
    {
        char *s = line, *eq;
        if (strncmp(s, "\xEF\xBB\xBF", 3) == 0) s += 3;
        s = trim(s);
        if (*s == 0 || *s == ';') continue;
        if (*s == '[')
        {
            if ((p = strchr(s, ']')) != NULL) *p = 0;
            s = trim(s + 1);
            in_section = section && strcasecmp(s, section) == 0;
            if (!section) len = add_name(buf, len, size, s);
            continue;
        }
        if (!in_section) continue;
        eq = strchr(s, '=');
        if (eq) *eq = 0;
        if (!key) len = add_name(buf, len, size, trim(s));
        else if (strcasecmp(trim(s), key) == 0)
        {
            char *v = eq ? trim(eq + 1) : "";
            size_t n = strlen(v);
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = 0; v++; }
            snprintf(buf, (size_t)size, "%s", v);
            fclose(f);
            return (unsigned int)strlen(buf);
        }
    }
    if (f) fclose(f);
    if (section && key)
    {
        snprintf(buf, (size_t)size, "%s", value);
        return (unsigned int)strlen(buf);
    }
    buf[len] = 0;
    return len;
}

long GetPrivateProfileString(const char *section, const char *key, const char *def,
                             char *retVal, int size, const char *filePath)
{
    return (long)read_profile(section, key, def, retVal, size, filePath);
}

unsigned int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                                      char *retVal, int size, const char *filePath)
{
    return read_profile(section, key, def, retVal, size, filePath);
}

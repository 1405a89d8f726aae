/*
 * Stand-in for the four advapi32 registry calls that RegistryUtilities imports, built with gcc into
 * libadvapi32.so beside ConsolePlugin.dll. It reads the registry from a .reg-style text file whose
 * path ADVAPI32_REGISTRY_FILE gives: [HKEY_LOCAL_MACHINE\...] sections and "name"="value" lines.
 * A key is there when its section is, and its subkeys are the sections directly under it. With
 * KEY_WOW64_32KEY, a key under HKEY_LOCAL_MACHINE\SOFTWARE\ is read from SOFTWARE\Wow6432Node\,
 * as Windows' 32-bit view does. It answers as for a standard user: a key under HKEY_LOCAL_MACHINE
 * opened with any write right gives ERROR_ACCESS_DENIED.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define KEY_WOW64_32KEY 0x0200
/* KEY_SET_VALUE, KEY_CREATE_SUB_KEY, KEY_CREATE_LINK, DELETE, WRITE_DAC and WRITE_OWNER */
#define KEY_WRITE_RIGHTS 0xD0026
#define REG_SZ 1
#define MAX_KEY 1024

static const char *hive_name(uintptr_t key)
{
    switch (key) {
    case 0x80000000: return "HKEY_CLASSES_ROOT";
    case 0x80000001: return "HKEY_CURRENT_USER";
    case 0x80000002: return "HKEY_LOCAL_MACHINE";
    case 0x80000003: return "HKEY_USERS";
    case 0x80000005: return "HKEY_CURRENT_CONFIG";
    default: return NULL;
    }
}

/* An open key's handle is a pointer to its full path. */
static const char *key_path(uintptr_t key)
{
    const char *hive = hive_name(key);
    return hive ? hive : (const char *)key;
}

/* The registry file's lines, with line ends cut off; NULL when it cannot be read. */
static char **read_lines(void)
{
    const char *file = getenv("ADVAPI32_REGISTRY_FILE");
    FILE *f = file ? fopen(file, "r") : NULL;
    if (!f)
        return NULL;
    size_t count = 0;
    char **lines = calloc(1, sizeof(char *));
    char line[4096];
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = '\0';
        lines = realloc(lines, (count + 2) * sizeof(char *));
        lines[count++] = strdup(line);
        lines[count] = NULL;
    }
    fclose(f);
    return lines;
}

static void free_lines(char **lines)
{
    for (char **l = lines; l && *l; l++)
        free(*l);
    free(lines);
}

/* The section that a line opens, or NULL; its name is copied into section. */
static int section_of(const char *line, char *section)
{
    size_t len = strlen(line);
    if (len < 2 || line[0] != '[' || line[len - 1] != ']' || len - 2 >= MAX_KEY)
        return 0;
    memcpy(section, line + 1, len - 2);
    section[len - 2] = '\0';
    return 1;
}

/* The part of section below path ("" for path itself), or NULL when section is not at or under it. */
static const char *below(const char *section, const char *path)
{
    size_t len = strlen(path);
    if (strncasecmp(section, path, len) != 0)
        return NULL;
    if (section[len] == '\0')
        return section + len;
    return section[len] == '\\' ? section + len + 1 : NULL;
}

/* Copies a quoted .reg string that starts at s into out, undoing \\ and \"; returns the text after it. */
static const char *unquote(const char *s, char *out)
{
    if (*s++ != '"')
        return NULL;
    while (*s && *s != '"') {
        if (*s == '\\' && s[1])
            s++;
        *out++ = *s++;
    }
    *out = '\0';
    return *s == '"' ? s + 1 : NULL;
}

int32_t RegOpenKeyEx(uintptr_t key, const char *subkey, uint32_t options, uint32_t sam, uintptr_t *result)
{
    char path[MAX_KEY], section[MAX_KEY];
    snprintf(path, sizeof path, subkey && *subkey ? "%s\\%s" : "%s", key_path(key), subkey);
    const char *software = below(path, "HKEY_LOCAL_MACHINE\\SOFTWARE");
    if ((sam & KEY_WOW64_32KEY) && software && *software && strncasecmp(software, "Wow6432Node", 11) != 0) {
        char rest[MAX_KEY];
        strcpy(rest, software);
        snprintf(path, sizeof path, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\%s", rest);
    }

    char **lines = read_lines();
    int found = 0;
    for (char **l = lines; l && *l && !found; l++)
        found = section_of(*l, section) && strcasecmp(section, path) == 0;
    free_lines(lines);
    if (!found)
        return ERROR_FILE_NOT_FOUND;
    if ((sam & KEY_WRITE_RIGHTS) && below(path, "HKEY_LOCAL_MACHINE"))
        return ERROR_ACCESS_DENIED;
    *result = (uintptr_t)strdup(path);
    return ERROR_SUCCESS;
}

int32_t RegEnumKeyEx(uintptr_t key, int32_t index, char *name, int32_t *name_size, int32_t reserved,
                     char *key_class, int32_t *class_size, int64_t *last_write)
{
    char section[MAX_KEY];
    const char *child = NULL;
    int32_t at = -1, code = ERROR_NO_MORE_ITEMS;
    char **lines = read_lines();
    for (char **l = lines; l && *l && at < index; l++) {
        child = section_of(*l, section) ? below(section, key_path(key)) : NULL;
        if (child && *child && !strchr(child, '\\'))
            at++;
    }
    if (at == index) {
        int32_t len = (int32_t)strlen(child);
        code = len < *name_size ? ERROR_SUCCESS : ERROR_MORE_DATA;
        if (code == ERROR_SUCCESS) {
            strcpy(name, child);
            *name_size = len;
            *last_write = 0;
        }
    }
    free_lines(lines);
    return code;
}

int32_t RegQueryValueEx(uintptr_t key, const char *value_name, void *reserved, uint32_t *type,
                        char *data, int32_t *data_size)
{
    char section[MAX_KEY], name[4096], value[4096];
    const char *path = key_path(key);
    int in_key = 0, code = ERROR_FILE_NOT_FOUND;
    char **lines = read_lines();
    for (char **l = lines; l && *l && code == ERROR_FILE_NOT_FOUND; l++) {
        if (section_of(*l, section)) {
            in_key = strcasecmp(section, path) == 0;
            continue;
        }
        const char *rest = in_key ? unquote(*l, name) : NULL;
        if (!rest || *rest != '=' || !unquote(rest + 1, value) || strcasecmp(name, value_name) != 0)
            continue;
        int32_t needed = (int32_t)strlen(value) + 1;
        code = needed > *data_size ? ERROR_MORE_DATA : ERROR_SUCCESS;
        if (code == ERROR_SUCCESS)
            strcpy(data, value);
        *type = REG_SZ;
        *data_size = needed;
    }
    free_lines(lines);
    return code;
}

int32_t RegCloseKey(uintptr_t key)
{
    if (!hive_name(key))
        free((void *)key);
    return ERROR_SUCCESS;
}

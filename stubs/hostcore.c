/* Stand-in for the CAD host's acedFindFile, which cannot run here: finds a file in the current
   folder or in one of the folders listed, separated by ':', in HOST_SEARCH_PATH, and writes its
   full path into result as UTF-16, as the host does. Returns FOUND or NOT_FOUND. */
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { FOUND = 0, NOT_FOUND = -1 };

static void convert(const char *to, const char *from, char *in, size_t inSize, char *out, size_t outSize) {
    iconv_t cd = iconv_open(to, from);
    memset(out, 0, outSize);
    outSize -= 2;
    iconv(cd, &in, &inSize, &out, &outSize);
    iconv_close(cd);
}

int acedFindFile(const uint16_t *name, uint16_t *result, uint64_t size) {
    char file[PATH_MAX], candidate[PATH_MAX * 2], full[PATH_MAX];
    size_t length = 0;
    while (name[length]) length++;
    convert("UTF-8", "UTF-16LE", (char *)name, length * 2, file, sizeof file);
    const char *searchPath = getenv("HOST_SEARCH_PATH");
    char folders[PATH_MAX * 4] = ".";
    if (searchPath) {
        strcat(folders, ":");
        strncat(folders, searchPath, sizeof folders - 3);
    }
    for (char *folder = strtok(folders, ":"); folder; folder = strtok(NULL, ":")) {
        strcpy(candidate, folder);
        strcat(strcat(candidate, "/"), file);
        if (access(candidate, F_OK) == 0 && realpath(candidate, full)) {
            convert("UTF-16LE", "UTF-8", full, strlen(full), (char *)result, size * 2);
            return FOUND;
        }
    }
    return NOT_FOUND;
}

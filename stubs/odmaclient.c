/* Stand-in for the DMS client library, which cannot be had here: odmaClient_FreeArray frees an
   array the client allocated. This client allocates with malloc, so it frees with free(). */
#include <stdint.h>
#include <stdlib.h>

void odmaClient_FreeArray(uint64_t array) {
    free((void *)(uintptr_t)array);
}

/* Stand-in for Windows' user32, which cannot run here: a small table of windows, each with a
   parent, a control id and a caption. The host's part builds its windows with CreateWindowExW
   (the id travels in the menu argument, as for child windows); the plug-in looks them up. Text
   is UTF-16, as on Windows. */
#include <stdint.h>
#include <stdlib.h>

typedef struct window {
    struct window *parent;
    intptr_t id;
    uint16_t text[260];
} window;

static window *windows[1024];
static int count;

static int find(const window *w) {
    for (int i = 0; i < count; i++)
        if (w && windows[i] == w) return i;
    return -1;
}

window *CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName,
                        uint32_t style, int x, int y, int width, int height, window *parent,
                        intptr_t id, void *instance, void *param) {
    window *w = calloc(1, sizeof *w);
    w->parent = parent;
    w->id = id;
    for (int i = 0; windowName && windowName[i] && i < 259; i++) w->text[i] = windowName[i];
    windows[count++] = w;
    return w;
}

window *GetParent(window *w) {
    return find(w) >= 0 ? w->parent : NULL;
}

window *GetDlgItem(window *dialog, int id) {
    for (int i = 0; i < count; i++)
        if (dialog && windows[i] && windows[i]->parent == dialog && windows[i]->id == id) return windows[i];
    return NULL;
}

int GetWindowTextW(window *w, uint16_t *buffer, int size) {
    int n = 0;
    if (find(w) >= 0)
        for (; n < size - 1 && w->text[n]; n++) buffer[n] = w->text[n];
    if (size > 0) buffer[n] = 0;
    return n;
}

int IsWindow(window *w) {
    return find(w) >= 0;
}

/* Closes the dialog: it leaves the table and its handle is no longer a window. */
int EndDialog(window *w, intptr_t result) {
    int i = find(w);
    if (i < 0) return 0;
    windows[i] = NULL;
    free(w);
    return 1;
}

/*
 * Stand-in for Windows' user32.dll (the window manager), loaded by Mono as libuser32.so for the
 * tray's [DllImport("user32.dll")] calls. RegisterWindowMessage gives every process the same id
 * for the same name, in the range of registered messages (0xC000-0xFFFF); PostMessage reports each
 * message on stderr (target, message id, wParam, lParam) and returns success.
 */
#include <stdint.h>
#include <stdio.h>

unsigned int RegisterWindowMessage(const char *name)
{
    /* FNV-1a hash of the name, folded into the registered-message range. */
    uint32_t hash = 2166136261u;
    for (; *name != '\0'; name++)
    {
        hash = (hash ^ (unsigned char)*name) * 16777619u;
    }
    return 0xC000u + hash % 0x4000u;
}

intptr_t PostMessage(intptr_t hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    fprintf(stderr, "PostMessage hWnd=0x%lX msg=0x%X wParam=%ld lParam=%ld\n",
            (long)hWnd, msg, (long)wParam, (long)lParam);
    fflush(stderr);
    return 1;
}

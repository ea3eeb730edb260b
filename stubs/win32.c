/* Stand-in for Windows' console calls (kernel32 GetConsoleWindow, user32 ShowWindow),
   which this machine lacks: there is no console window here to find or hide. */
#include <stddef.h>

void *GetConsoleWindow(void)
{
    return NULL;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 0;
}

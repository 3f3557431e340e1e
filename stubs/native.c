/* Stand-in for the kernel32.dll and user32.dll calls of the program, which Mono lacks
   (mapped by RdpSecurityManager.exe.config): OutputDebugString writes to standard error,
   and the window calls answer as a plain window manager would. */
#include <stdio.h>

void OutputDebugString(const char *text)
{
    fputs(text, stderr);
}

int IsIconic(void *window)
{
    return 0;
}

int ShowWindowAsync(void *window, int command)
{
    return 1;
}

int SetForegroundWindow(void *window)
{
    return 1;
}

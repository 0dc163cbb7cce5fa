/*
 * Stand-in for Windows' User32.dll, the two calls that the notebook sync makes (Win32Helper).
 * There are no windows here: FindWindow finds none and PostMessage posts nothing.
 */
#include <stddef.h>

void *FindWindow(const void *className, const void *windowName)
{
    return NULL;
}

int PostMessage(void *hwnd, int msg, int wParam, int lParam)
{
    return 0;
}

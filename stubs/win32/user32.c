/* Stand-in for the Windows user32.dll on hosts other than Windows, mapped by src/App.config:
 * a terminal has no window to show. */
int ShowWindow(void *window, int show) { return 0; }

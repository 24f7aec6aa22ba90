/* Stand-in for the Windows shell32.dll on hosts other than Windows, mapped by src/App.config.
 * CommandLineToArgvW splits a UTF-16 command line by Windows' documented rules and returns one
 * allocated block: the array of pointers, then the strings, freed at once with free(). */
#include <stdint.h>
#include <stdlib.h>

uint16_t **CommandLineToArgvW(const uint16_t *command_line, int *count)
{
    size_t length = 0;
    while (command_line[length])
        length++;
    /* At most length + 1 arguments, and no more characters than the input plus their ends. */
    uint16_t **argv = malloc((length + 1) * sizeof(uint16_t *) + (2 * length + 1) * sizeof(uint16_t));
    if (!argv)
        return NULL;
    uint16_t *out = (uint16_t *)(argv + length + 1);
    const uint16_t *p = command_line;
    int n = 0;
    for (;;) {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        argv[n] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\' && n > 0) {
                /* The program name keeps its backslashes; elsewhere they count before a quote. */
                size_t slashes = 0;
                while (*p == '\\') {
                    slashes++;
                    p++;
                }
                for (size_t i = 0; i < (*p == '"' ? slashes / 2 : slashes); i++)
                    *out++ = '\\';
                if (*p == '"' && slashes % 2) {
                    *out++ = '"';
                    p++;
                }
            } else if (*p == '"') {
                quoted = !quoted;
                p++;
            } else {
                *out++ = *p++;
            }
        }
        *out++ = 0;
        n++;
    }
    *count = n;
    return argv;
}

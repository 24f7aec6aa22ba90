/* Stand-in for the Windows kernel32.dll on hosts other than Windows, mapped by src/App.config.
 * The console calls answer as a terminal does. CreateFile opens a path through Mono's own file
 * layer, whose handles Mono's FileStream accepts; "file:stream" is a plain file name here. */
#include <stdint.h>
#include <stddef.h>

typedef void MonoMethodDesc, MonoMethod, MonoImage, MonoDomain, MonoString, MonoObject;
extern MonoMethodDesc *mono_method_desc_new(const char *name, int include_namespace);
extern MonoMethod *mono_method_desc_search_in_image(MonoMethodDesc *desc, MonoImage *image);
extern MonoImage *mono_get_corlib(void);
extern MonoDomain *mono_domain_get(void);
extern MonoString *mono_string_new(MonoDomain *domain, const char *text);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

/* The process runs in its terminal, which is its console already. */
int AttachConsole(int pid) { return 1; }
int AllocConsole(void) { return 1; }
void *GetConsoleWindow(void) { return NULL; }

/* access, share and mode arrive as .NET's FileAccess, FileShare and FileMode numbers. */
intptr_t CreateFile(const char *path, int32_t access, int32_t share, void *security,
                    int32_t mode, int32_t flags, void *template_file)
{
    static MonoMethod *monoio_open;
    if (!monoio_open)
        monoio_open = mono_method_desc_search_in_image(mono_method_desc_new(
            "System.IO.MonoIO:Open(string,System.IO.FileMode,System.IO.FileAccess,System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)",
            1), mono_get_corlib());
    int32_t options = 0, error = 0;
    void *params[] = { mono_string_new(mono_domain_get(), path), &mode, &access, &share, &options, &error };
    MonoObject *exception = NULL;
    MonoObject *handle = mono_runtime_invoke(monoio_open, NULL, params, &exception);
    return exception || !handle ? -1 : *(intptr_t *)mono_object_unbox(handle);
}

/*
 * Stand-in for the two functions of Windows' kernel32.dll that CursorLang's core library calls on
 * Linux, built as libkernel32.dll.so for DllImport("kernel32.dll"). A process here never has
 * package identity, and its only module handle is the program's own.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))
#define APPMODEL_ERROR_NO_PACKAGE 15700

EXPORT long GetCurrentPackageFullName(uint32_t *length, uint16_t *name)
{
    (void)name;
    *length = 0;
    return APPMODEL_ERROR_NO_PACKAGE;
}

/* Only the program itself (a null name) is found; no other module is looked up by name. */
EXPORT void *GetModuleHandleW(const uint16_t *name)
{
    return name ? NULL : dlopen(NULL, RTLD_LAZY);
}

/* Stand-in for the Windows service control manager (advapi32): keeps installed services in a text file, one "name\tdisplay name\texecutable path" line each; the file is $ARCANE_SERVICES_FILE if set, else services.txt beside this library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SC_MANAGER_CONNECT 0x0001
#define SC_MANAGER_CREATE_SERVICE 0x0002

typedef struct { unsigned Access; } Handle;

static void ServicesFile(char *Path, size_t Size)
{
    const char *env = getenv("ARCANE_SERVICES_FILE");
    Dl_info info;
    if (env && *env)
    {
        snprintf(Path, Size, "%s", env);
        return;
    }
    dladdr((void *)ServicesFile, &info);
    const char *slash = strrchr(info.dli_fname, '/');
    snprintf(Path, Size, "%.*sservices.txt", slash ? (int)(slash - info.dli_fname + 1) : 0, info.dli_fname);
}

static int IsListed(const char *Name)
{
    char path[4096], line[8192];
    size_t len = strlen(Name);
    int found = 0;
    ServicesFile(path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f))
        found = strncmp(line, Name, len) == 0 && line[len] == '\t';
    fclose(f);
    return found;
}

static Handle *NewHandle(unsigned Access)
{
    Handle *h = malloc(sizeof *h);
    if (h)
        h->Access = Access;
    return h;
}

Handle *OpenSCManagerA(const char *MachineName, const char *DatabaseName, unsigned DesiredAccess)
{
    return NewHandle(DesiredAccess);
}

Handle *OpenServiceA(Handle *Manager, const char *Name, unsigned DesiredAccess)
{
    if (!Manager || !(Manager->Access & SC_MANAGER_CONNECT) || !Name || !IsListed(Name))
        return NULL;
    return NewHandle(DesiredAccess);
}

Handle *CreateServiceA(Handle *Manager, const char *Name, const char *DisplayName, unsigned DesiredAccess,
    unsigned ServiceType, unsigned StartType, unsigned ErrorControl, const char *BinaryPathName,
    const char *LoadOrderGroup, unsigned *TagId, const char *Dependencies, const char *ServiceStartName, const char *Password)
{
    char path[4096];
    if (!Manager || !(Manager->Access & SC_MANAGER_CREATE_SERVICE) || !Name || !*Name || strpbrk(Name, "\t\n") || !BinaryPathName || IsListed(Name))
        return NULL;
    ServicesFile(path, sizeof path);
    FILE *f = fopen(path, "a");
    if (!f)
        return NULL;
    fprintf(f, "%s\t%s\t%s\n", Name, DisplayName ? DisplayName : Name, BinaryPathName);
    if (fclose(f) != 0)
        return NULL;
    return NewHandle(DesiredAccess);
}

int CloseServiceHandle(Handle *Service)
{
    if (!Service)
        return 0;
    free(Service);
    return 1;
}

/*
 * Stand-in for the four kernel32.dll calls that PririZa makes, for running under Mono:
 * IsWow64Process2, GetUserGeoID, GetGeoInfo and GetUserDefaultLCID. Built by gcc to
 * libkernel32.so and mapped to kernel32.dll through OblaVan.dll.config.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

#define GEOCLASS_NATION 16
#define GEO_FRIENDLYNAME 8

/* A small table of nations: ISO code, Windows geo id, friendly name. */
static const struct { const char *iso; int id; const char *name; } nations[] = {
    { "AU", 12, "Australia" }, { "BR", 32, "Brazil" }, { "CA", 39, "Canada" },
    { "CN", 45, "China" }, { "FR", 84, "France" }, { "DE", 94, "Germany" },
    { "IN", 113, "India" }, { "IT", 118, "Italy" }, { "JP", 122, "Japan" },
    { "ES", 217, "Spain" }, { "GB", 242, "United Kingdom" }, { "US", 244, "United States" },
};
#define NATIONS (int)(sizeof(nations) / sizeof(nations[0]))

int IsWow64Process2(void *process, unsigned short *processMachine, unsigned short *nativeMachine)
{
    struct utsname name;
    (void)process;
    *processMachine = 0; /* IMAGE_FILE_MACHINE_UNKNOWN: not a WOW64 process */
    *nativeMachine = 0x8664;
    if (uname(&name) == 0 && strcmp(name.machine, "aarch64") == 0)
        *nativeMachine = 0xAA64;
    return 1;
}

/* The nation of LANG's territory, as in en_US.UTF-8; -1 where unknown. */
int GetUserGeoID(int geoClass)
{
    const char *lang = getenv("LANG");
    const char *territory = lang ? strchr(lang, '_') : NULL;
    if (geoClass != GEOCLASS_NATION || territory == NULL)
        return -1;
    for (int i = 0; i < NATIONS; i++)
        if (strncmp(territory + 1, nations[i].iso, 2) == 0)
            return nations[i].id;
    return -1;
}

int GetGeoInfo(int geoId, int geoType, char *geoData, int cchData, int langId)
{
    (void)langId;
    for (int i = 0; i < NATIONS; i++)
        if (nations[i].id == geoId && geoType == GEO_FRIENDLYNAME && cchData > 0)
            return snprintf(geoData, cchData, "%s", nations[i].name) + 1;
    return 0;
}

/* en-US */
int GetUserDefaultLCID(void)
{
    return 0x0409;
}

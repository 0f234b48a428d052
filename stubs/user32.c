/*
 * Stand-in for Windows' device notifications, which Linux does not have. Mono's own user32 has
 * no RegisterDeviceNotification; src/App.config maps this program's user32.dll imports here.
 * It accepts a window's device-interface filter and hands back a handle; nothing on Linux sends
 * WM_DEVICECHANGE afterwards, so the tests send it themselves.
 */
#include <stddef.h>
#include <stdint.h>

#define DBT_DEVTYP_DEVICEINTERFACE 5

void *RegisterDeviceNotification(void *recipient, const int32_t *filter, int32_t flags) {
    (void)flags;
    if (recipient == NULL || filter == NULL || filter[1] != DBT_DEVTYP_DEVICEINTERFACE) {
        return NULL;
    }
    return (void *)filter;
}

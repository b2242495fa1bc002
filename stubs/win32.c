/* Stand-in for the Windows calls that LyncConsole makes: user32.dll (SendInput, GetLastInputInfo)
 * and Powrprof.dll (SetSuspendState). The person at the machine is the one at the program's
 * console: a line typed on its standard input is input. The machine is not put to sleep. Built as
 * libuser32.so, with libPowrprof.so linked to it. A failing call leaves its error code in errno,
 * where Mono takes the last error from. */
#include <errno.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <time.h>
#include <unistd.h>

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

static uint32_t last_input_time;

/* Milliseconds since boot, as GetTickCount. */
static uint32_t tick_count(void)
{
    struct timespec now;
    clock_gettime(CLOCK_BOOTTIME, &now);
    return (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

uint32_t SendInput(uint32_t count, void *inputs, int size)
{
    last_input_time = tick_count();
    return count;
}

int GetLastInputInfo(LASTINPUTINFO *info)
{
    struct pollfd console = { 0, POLLIN, 0 };
    char typed[256];
    while (poll(&console, 1, 0) > 0 && read(0, typed, sizeof typed) > 0)
        last_input_time = tick_count();
    if (info->cbSize != sizeof *info) {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }
    info->dwTime = last_input_time;
    return 1;
}

int SetSuspendState(int hibernate, int forceCritical, int disableWakeEvent)
{
    printf("The machine would sleep now (hibernate %d, forceCritical %d, disableWakeEvent %d)\n",
           hibernate, forceCritical, disableWakeEvent);
    fflush(stdout);
    return 1;
}

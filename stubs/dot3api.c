/*
 * Stand-in for Windows' dot3api (the wired AutoConfig API), so that COSAN's NetworkStateMonitor
 * runs off Windows. Only the four functions it calls are here.
 *
 * The adapters come from the text file named by the environment variable DOT3_ADAPTERS, read
 * afresh on every call, one adapter a line: GUID<TAB>STATE<TAB>STATUS, where STATE is the
 * Dot3InterfaceState number (1 Disabled ... 7 Blocked). No file, no adapters.
 * The list is laid out as NativeMethods reads it: an 8-byte header, then 532-byte entries.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8

typedef struct {
  uint32_t data1;
  uint16_t data2, data3;
  uint8_t data4[8];
} guid_t;

typedef struct {
  guid_t interfaceGuid;
  uint16_t interfaceDescription[256];
  int32_t isState;
} interface_info_t;

typedef struct {
  uint32_t numberOfItems;
  uint32_t index;
  interface_info_t items[];
} interface_info_list_t;

uint32_t Dot3OpenHandle(uint32_t clientVersion, void *reserved, uint32_t *negotiatedVersion, void **clientHandle) {
  *negotiatedVersion = 1;
  *clientHandle = malloc(1);
  return *clientHandle ? ERROR_SUCCESS : ERROR_NOT_ENOUGH_MEMORY;
}

uint32_t Dot3CloseHandle(void *clientHandle, void *reserved) {
  free(clientHandle);
  return ERROR_SUCCESS;
}

uint32_t Dot3EnumInterfaces(void *clientHandle, void *reserved, interface_info_list_t **interfaceList) {
  /* A handle that failed to open is refused, which NetworkStateMonitor counts as Disabled. */
  if (clientHandle == NULL)
    return ERROR_INVALID_HANDLE;

  interface_info_list_t *list = calloc(1, sizeof *list);
  if (list == NULL)
    return ERROR_NOT_ENOUGH_MEMORY;
  const char *path = getenv("DOT3_ADAPTERS");
  FILE *file = path ? fopen(path, "r") : NULL;
  char line[1024];
  while (file && fgets(line, sizeof line, file)) {
    interface_info_t info = {0};
    guid_t *g = &info.interfaceGuid;
    if (sscanf(line, "%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx\t%d", &g->data1, &g->data2, &g->data3,
               &g->data4[0], &g->data4[1], &g->data4[2], &g->data4[3], &g->data4[4], &g->data4[5], &g->data4[6],
               &g->data4[7], &info.isState) != 12)
      continue;
    interface_info_list_t *grown = realloc(list, sizeof *list + (list->numberOfItems + 1) * sizeof info);
    if (grown == NULL) {
      free(list);
      fclose(file);
      return ERROR_NOT_ENOUGH_MEMORY;
    }
    list = grown;
    list->items[list->numberOfItems++] = info;
  }
  if (file)
    fclose(file);
  *interfaceList = list;
  return ERROR_SUCCESS;
}

void Dot3FreeMemory(void *memory) {
  free(memory);
}

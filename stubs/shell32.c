/* Stand-in for the Windows shell (shell32.dll): not the real shell. It holds only the four functions
 * that the plug-in's file explorer command calls, and prints what the shell would open instead of
 * opening a window. Mono loads it as libshell32.so from beside the plug-in's assembly. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

/* The item list: the path it was made from, turned from UTF-16 into UTF-8. */
void *ILCreateFromPathW(const uint16_t *path)
{
    size_t length = 0;
    while (path[length] != 0)
    {
        length++;
    }
    size_t inLeft = length * 2, outLeft = length * 3 + 1;
    char *list = calloc(outLeft, 1), *in = (char *)path, *out = list;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    return list;
}

void ILFree(void *list)
{
    free(list);
}

int SHOpenFolderAndSelectItems(const char *folder, int count, const char **items, int flags)
{
    int i;
    printf("explorer: %s, selected:", folder);
    for (i = 0; i < count; i++)
    {
        printf(" %s", items[i]);
    }
    printf("\n");
    fflush(stdout);
    return 0;
}

/* The leading fields of SHELLEXECUTEINFO, up to the item list of the folder to open. */
struct ShellExecuteInfo
{
    int cbSize;
    unsigned int fMask;
    void *hwnd;
    const char *lpVerb;
    const char *lpFile;
    const char *lpParameters;
    const char *lpDirectory;
    int nShow;
    void *hInstApp;
    const char *lpIDList;
};

int ShellExecuteEx(struct ShellExecuteInfo *info)
{
    printf("explorer: %s\n", info->lpIDList);
    fflush(stdout);
    return 1;
}

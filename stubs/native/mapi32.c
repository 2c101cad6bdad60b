/* Stands in for Windows' Simple MAPI (mapi32.dll): MAPISendMail hands the message to the default
   mail program the way this machine opens mail, as a mailto: link run through xdg-open
   (stubs/bin/xdg-open when it is first on PATH). Attachments cannot travel in a link. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct { uint32_t ulReserved, ulRecipClass; char *lpszName, *lpszAddress; uint32_t ulEIDSize; void *lpEntryID; } MapiRecipDesc;

typedef struct
{
    uint32_t ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    void *lpFiles;
} MapiMessage;

#define MAPI_E_FAILURE 2

static void append_encoded(char *out, size_t size, const char *text)
{
    size_t n = strlen(out);
    for (; text && *text && n + 4 < size; text++)
    {
        unsigned char c = (unsigned char)*text;
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || strchr("-_.~@", c))
            out[n++] = c;
        else
            n += snprintf(out + n, size - n, "%%%02X", c);
    }
    out[n] = 0;
}

uint32_t MAPISendMail(void *session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    char url[16384] = "mailto:";
    const char *headers[] = { "to", "cc", "bcc" };
    int first = 1;
    pid_t pid;
    int status;
    for (int kind = 1; kind <= 3; kind++)
        for (uint32_t i = 0; i < message->nRecipCount; i++)
        {
            const char *address = message->lpRecips[i].lpszAddress ? message->lpRecips[i].lpszAddress : message->lpRecips[i].lpszName;
            if (message->lpRecips[i].ulRecipClass != (uint32_t)kind || address == NULL)
                continue;
            if (strncmp(address, "SMTP:", 5) == 0)
                address += 5;
            strcat(url, first ? "?" : "&");
            strcat(url, headers[kind - 1]);
            strcat(url, "=");
            append_encoded(url, sizeof url, address);
            first = 0;
        }
    strcat(url, first ? "?subject=" : "&subject=");
    append_encoded(url, sizeof url, message->lpszSubject);
    strcat(url, "&body=");
    append_encoded(url, sizeof url, message->lpszNoteText);

    if ((pid = fork()) == 0)
    {
        execlp("xdg-open", "xdg-open", url, (char *)NULL);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &status, 0) < 0 || !WIFEXITED(status) || WEXITSTATUS(status) != 0)
        return MAPI_E_FAILURE;
    return 0;
}

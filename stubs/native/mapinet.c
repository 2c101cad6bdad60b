/* Stands in for MapiNet64.dll, the native MAPI helper the Outlook add-in loads by path: an
   in-memory property store keyed by the MAPI object (its COM identity pointer), with named
   property IDs, attachments added to messages, and store advise connections. Two exports of its
   own serve the in-memory Outlook host: PritaToStub_NotifyNewMail fires the callbacks advised on
   a store, PritaToStub_GetAttachment reads back an attachment added by MapiAddAttachment. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef void (*StoreEventCallback)(const WCHAR *entryId, const WCHAR *parentId);

#define MAPI_E_NOT_FOUND ((int)0x8004010F)
#define PT_UNSPECIFIED 0x0000
#define PT_LONG 0x0003
#define PT_BOOLEAN 0x000B
#define PT_STRING8 0x001E
#define PT_UNICODE 0x001F
#define PT_SYSTIME 0x0040
#define PT_BINARY 0x0102
#define PR_ATTACH_DATA_BIN 0x37010102u

typedef struct Prop { uint32_t tag; int64_t num; void *data; int32_t len; struct Prop *next; } Prop;
typedef struct Attach { WCHAR *fileName, *contentId, *mimeType; uint8_t *data; int32_t size; struct Attach *next; } Attach;
typedef struct Obj { void *key; Prop *props; Attach *attachments; struct Obj *next; } Obj;
typedef struct Conn { void *key; intptr_t id; StoreEventCallback callback; struct Conn *next; } Conn;
typedef struct Named { uint8_t guid[16]; WCHAR *name; uint32_t id; struct Named *next; } Named;

typedef struct Unknown { const struct UnknownVtbl *vtbl; } Unknown;
struct UnknownVtbl
{
    int (*QueryInterface)(Unknown *self, const uint8_t *iid, void **out);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
};

static const uint8_t IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static Obj *objects;
static Conn *connections;
static Named *names;
static uint32_t nextNamedId = 0x8000;
static intptr_t nextConnectionId;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The IUnknown of an object is its identity, whichever interface pointer was passed. */
static void *identity(Unknown *unk)
{
    void *id = NULL;
    if (unk && unk->vtbl->QueryInterface(unk, IID_IUnknown, &id) == 0 && id)
    {
        ((Unknown *)id)->vtbl->Release(id);
        return id;
    }
    return unk;
}

static Obj *find_obj(void *key, int create)
{
    for (Obj *o = objects; o; o = o->next)
        if (o->key == key)
            return o;
    if (!create)
        return NULL;
    Obj *o = calloc(1, sizeof(Obj));
    o->key = key;
    o->next = objects;
    objects = o;
    return o;
}

/* A tag without a type matches the same property ID of any type; the two string types match
   each other, since strings are kept as Unicode. */
static int tag_matches(uint32_t stored, uint32_t wanted)
{
    uint32_t st = stored & 0xFFFF, wt = wanted & 0xFFFF;
    if ((stored >> 16) != (wanted >> 16))
        return 0;
    return wt == PT_UNSPECIFIED || wt == st || (wt == PT_STRING8 && st == PT_UNICODE);
}

static Prop **find_prop(Obj *o, uint32_t tag)
{
    Prop **pp = &o->props;
    while (*pp && !tag_matches((*pp)->tag, tag))
        pp = &(*pp)->next;
    return pp;
}

static void remove_prop(Obj *o, uint32_t tag)
{
    Prop **pp = find_prop(o, tag);
    if (*pp)
    {
        Prop *p = *pp;
        *pp = p->next;
        free(p->data);
        free(p);
    }
}

static void set_prop(Unknown *unk, uint32_t tag, uint32_t defaultType, int64_t num, const void *data, int32_t len)
{
    if ((tag & 0xFFFF) == PT_UNSPECIFIED)
        tag |= defaultType;
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(unk), 1);
    remove_prop(o, tag & 0xFFFF0000u);
    Prop *p = calloc(1, sizeof(Prop));
    p->tag = tag;
    p->num = num;
    p->len = len;
    if (data)
    {
        p->data = malloc(len ? len : 1);
        memcpy(p->data, data, len);
    }
    p->next = o->props;
    o->props = p;
    pthread_mutex_unlock(&lock);
}

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static WCHAR *wdup(const WCHAR *s)
{
    if (!s)
        return NULL;
    size_t bytes = (wlen(s) + 1) * sizeof(WCHAR);
    return memcpy(malloc(bytes), s, bytes);
}

int MapiSetOnePropLong(Unknown *unk, uint32_t tag, int32_t value)
{
    set_prop(unk, tag, PT_LONG, value, NULL, 0);
    return 0;
}

int MapiSetOnePropBool(Unknown *unk, uint32_t tag, int32_t value)
{
    set_prop(unk, tag, PT_BOOLEAN, value, NULL, 0);
    return 0;
}

int MapiSetOnePropSysTime(Unknown *unk, uint32_t tag, int64_t value)
{
    set_prop(unk, tag, PT_SYSTIME, value, NULL, 0);
    return 0;
}

int MapiSetOnePropString(Unknown *unk, uint32_t tag, const WCHAR *value)
{
    if ((tag & 0xFFFF) == PT_STRING8)
        tag = (tag & 0xFFFF0000u) | PT_UNICODE;
    int32_t chars = value ? (int32_t)wlen(value) : 0;
    set_prop(unk, tag, PT_UNICODE, 0, value ? value : (const WCHAR *)u"", chars * (int32_t)sizeof(WCHAR));
    return 0;
}

int MapiSetOnePropBinary(Unknown *unk, uint32_t tag, const uint8_t *value, int32_t length)
{
    set_prop(unk, tag, PT_BINARY, 0, value, length);
    return 0;
}

/* Strings are copied into the caller's buffer of cpStringValue characters, truncated and always
   terminated; stringNeededLength is the full length without the terminator. */
int MapiGetOneProp(Unknown *unk, uint32_t tag, uint32_t *propType, int64_t *value, WCHAR *stringValue,
                   int32_t cpStringValue, int32_t *stringNeededLength)
{
    int hr = MAPI_E_NOT_FOUND;
    *propType = 0;
    *value = 0;
    *stringNeededLength = 0;
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(unk), 0);
    Prop *p = o ? *find_prop(o, tag) : NULL;
    if (p)
    {
        *propType = p->tag & 0xFFFF;
        *value = p->num;
        if (*propType == PT_UNICODE)
        {
            int32_t chars = p->len / (int32_t)sizeof(WCHAR);
            *stringNeededLength = chars;
            if (cpStringValue > 0)
            {
                int32_t n = chars < cpStringValue - 1 ? chars : cpStringValue - 1;
                memcpy(stringValue, p->data, n * sizeof(WCHAR));
                stringValue[n] = 0;
            }
        }
        hr = 0;
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

int MapiDeleteProp(Unknown *unk, uint32_t tag)
{
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(unk), 0);
    if (o)
        remove_prop(o, tag);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Changes are kept as soon as they are made. */
int MapiSaveChanges(Unknown *unk)
{
    return 0;
}

/* Named properties get IDs from 0x8000 up, one per GUID and name, the same for every object. */
int MapiGetIDFromName(Unknown *unk, const uint8_t *guid, const WCHAR *name, uint32_t propType, uint32_t *propTag)
{
    pthread_mutex_lock(&lock);
    Named *n = names;
    while (n && !(memcmp(n->guid, guid, 16) == 0 && wlen(n->name) == wlen(name)
                  && memcmp(n->name, name, wlen(name) * sizeof(WCHAR)) == 0))
        n = n->next;
    if (!n)
    {
        n = calloc(1, sizeof(Named));
        memcpy(n->guid, guid, 16);
        n->name = wdup(name);
        n->id = nextNamedId++;
        n->next = names;
        names = n;
    }
    *propTag = (n->id << 16) | (propType & 0xFFFF);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Reads the attachment's PR_ATTACH_DATA_BIN into buffer, at most bufferSize bytes. */
int MapiGetAttachmentData(Unknown *attachment, uint8_t *buffer, int32_t bufferSize, int32_t *bytesRead)
{
    int hr = MAPI_E_NOT_FOUND;
    *bytesRead = 0;
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(attachment), 0);
    Prop *p = o ? *find_prop(o, PR_ATTACH_DATA_BIN) : NULL;
    if (p)
    {
        *bytesRead = p->len < bufferSize ? p->len : bufferSize;
        memcpy(buffer, p->data, *bytesRead);
        hr = 0;
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

int MapiAddAttachment(Unknown *message, const WCHAR *fileName, const WCHAR *contentId, const WCHAR *mimeType,
                      const uint8_t *data, int32_t dataSize)
{
    Attach *a = calloc(1, sizeof(Attach));
    a->fileName = wdup(fileName);
    a->contentId = wdup(contentId);
    a->mimeType = wdup(mimeType);
    a->data = malloc(dataSize ? dataSize : 1);
    memcpy(a->data, data, dataSize);
    a->size = dataSize;
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(message), 1);
    Attach **pa = &o->attachments;
    while (*pa)
        pa = &(*pa)->next;
    *pa = a;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* The message's properties and attachments are forgotten. */
int MapiDiscardMessage(Unknown *message, Unknown *folder)
{
    pthread_mutex_lock(&lock);
    void *key = identity(message);
    for (Obj **po = &objects; *po; po = &(*po)->next)
    {
        if ((*po)->key == key)
        {
            Obj *o = *po;
            *po = o->next;
            while (o->props)
                remove_prop(o, o->props->tag);
            for (Attach *a = o->attachments, *next; a; a = next)
            {
                next = a->next;
                free(a->fileName);
                free(a->contentId);
                free(a->mimeType);
                free(a->data);
                free(a);
            }
            free(o);
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Every address entry is its own original entry; the out pointer is AddRef'ed as COM requires. */
int MapiGetOriginalAddressBookEntry(Unknown *session, Unknown *addressEntry, Unknown **originalAddressEntry)
{
    addressEntry->vtbl->AddRef(addressEntry);
    *originalAddressEntry = addressEntry;
    return 0;
}

int MapiMessageStoreAdivse(Unknown *store, StoreEventCallback callback, intptr_t *connectionId)
{
    Conn *c = calloc(1, sizeof(Conn));
    c->callback = callback;
    pthread_mutex_lock(&lock);
    c->key = identity(store);
    c->id = ++nextConnectionId;
    c->next = connections;
    connections = c;
    *connectionId = c->id;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* This store knows no stores of a session, so none are advised. */
int MapiMessageStoreAdviseAll(Unknown *session, StoreEventCallback callback, uint32_t *pcbULConnections,
                              intptr_t *connections, void **msgStores)
{
    *pcbULConnections = 0;
    return 0;
}

int MapiMessageStoreUnadivse(Unknown *store, intptr_t connectionId)
{
    pthread_mutex_lock(&lock);
    void *key = identity(store);
    for (Conn **pc = &connections; *pc; pc = &(*pc)->next)
    {
        if ((*pc)->key == key && (*pc)->id == connectionId)
        {
            Conn *c = *pc;
            *pc = c->next;
            free(c);
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

/* No form registry here: installing or removing a form succeeds without effect. */
int MapiRemoveForm(const WCHAR *messageClass)
{
    return 0;
}

int MapiInstallForm(const WCHAR *path)
{
    return 0;
}

/* The in-memory host has no POP3 accounts. */
int MapiAnyPOP3Accounts(Unknown *session, int32_t *anyPOP3)
{
    *anyPOP3 = 0;
    return 0;
}

/* Called by the host when a message arrives in store: calls every callback advised on it, as
   MAPI's new-mail notification does. Returns the number of callbacks called. */
int PritaToStub_NotifyNewMail(Unknown *store, const WCHAR *entryId, const WCHAR *parentId)
{
    StoreEventCallback callbacks[64];
    int n = 0;
    pthread_mutex_lock(&lock);
    void *key = identity(store);
    for (Conn *c = connections; c && n < 64; c = c->next)
        if (c->key == key)
            callbacks[n++] = c->callback;
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < n; i++)
        callbacks[i](entryId, parentId);
    return n;
}

/* The index-th attachment MapiAddAttachment added to message; the pointers stay valid until the
   message is discarded. Returns MAPI_E_NOT_FOUND past the last one. */
int PritaToStub_GetAttachment(Unknown *message, int32_t index, const WCHAR **fileName, const WCHAR **contentId,
                              const WCHAR **mimeType, const uint8_t **data, int32_t *size)
{
    int hr = MAPI_E_NOT_FOUND;
    pthread_mutex_lock(&lock);
    Obj *o = find_obj(identity(message), 0);
    Attach *a = o ? o->attachments : NULL;
    while (a && index-- > 0)
        a = a->next;
    if (a)
    {
        *fileName = a->fileName;
        *contentId = a->contentId;
        *mimeType = a->mimeType;
        *data = a->data;
        *size = a->size;
        hr = 0;
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

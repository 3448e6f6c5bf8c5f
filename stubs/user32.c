/*
 * Stand-in for the parts of Windows' user32.dll that CursorLang's core library calls, so that it
 * runs on Linux: built as libuser32.dll.so, which .NET loads for DllImport("user32.dll").
 * It is not Windows: it keeps, in memory and for this process only, per-thread message queues,
 * thread timers, windows with their classes, registered messages, a set of installed keyboard
 * layouts with a foreground window, and low-level keyboard hooks. The StubBringWindowToForeground
 * and StubPressKey exports play the user's part for a test.
 * STUB_KEYBOARD_LAYOUTS lists the installed layouts as hex language ids ("0409,0419" when unset).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/syscall.h>

#define EXPORT __attribute__((visibility("default")))
#define WM_QUIT 0x0012
#define WM_TIMER 0x0113
#define WM_INPUTLANGCHANGEREQUEST 0x0050
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define WH_KEYBOARD_LL 13
#define LLKHF_UP 0x80
#define HKL_PREV 0
#define HKL_NEXT 1
#define HOOK_TIMEOUT_MS 1000

typedef struct { void *hwnd; uint32_t message; uintptr_t wParam; intptr_t lParam; uint32_t time; int32_t x, y; uint32_t lPrivate; } MSG;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef void (*TIMERPROC)(void *, uint32_t, uintptr_t, uint32_t);
typedef intptr_t (*WNDPROC)(void *, uint32_t, uintptr_t, intptr_t);
typedef intptr_t (*HOOKPROC)(int, uintptr_t, intptr_t);
typedef struct {
    uint32_t cbSize, style; WNDPROC lpfnWndProc; int32_t cbClsExtra, cbWndExtra;
    void *hInstance, *hIcon, *hCursor, *hbrBackground; const uint16_t *lpszMenuName, *lpszClassName; void *hIconSm;
} WNDCLASSEXW;

struct posted { MSG msg; struct posted *next; };
struct key { KBDLLHOOKSTRUCT data; int taken, done, abandoned; intptr_t result; struct key *next; };
struct queue { pid_t thread; struct posted *head, *tail; struct key *keys; int quit; intptr_t quit_code; struct queue *next; };
struct timer { uintptr_t id; pid_t thread; uint32_t interval; uint64_t due; TIMERPROC proc; struct timer *next; };
struct wclass { uint16_t *name; WNDPROC proc; struct wclass *next; };
/* A window of another program has no queue here: its thread id is made up and never pumps. */
struct window { uintptr_t handle; pid_t thread; int foreign; struct wclass *cls; uint16_t layout; struct window *next; };
struct hook { uintptr_t handle; pid_t thread; HOOKPROC proc; struct hook *next; };
struct message_name { uint16_t *name; uint16_t id; struct message_name *next; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed;
static struct queue *queues;
static struct timer *timers;
static struct wclass *classes;
static struct window *windows, *foreground;
static struct hook *hooks;
static struct message_name *message_names;
static uintptr_t next_handle = 0x10000, next_timer = 1;
static uint16_t next_atom = 0xC000;
static pid_t next_foreign_thread = 0x40000000;
static uint16_t layouts[16];
static int layout_count;

static pid_t current_thread(void) { return (pid_t)syscall(SYS_gettid); }

static uint64_t now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint64_t)t.tv_sec * 1000 + (uint64_t)t.tv_nsec / 1000000;
}

static void wait_until(uint64_t due)
{
    if (due == UINT64_MAX) { pthread_cond_wait(&changed, &lock); return; }
    struct timespec t = { (time_t)(due / 1000), (long)(due % 1000) * 1000000 };
    pthread_cond_timedwait(&changed, &lock, &t);
}

static size_t text_length(const uint16_t *s) { size_t n = 0; while (s[n]) n++; return n; }
static int text_equal(const uint16_t *a, const uint16_t *b) { while (*a && *a == *b) { a++; b++; } return *a == *b; }
static uint16_t *text_copy(const uint16_t *s)
{
    size_t size = (text_length(s) + 1) * sizeof(uint16_t);
    return memcpy(malloc(size), s, size);
}

static struct window *create_window(pid_t thread, int foreign, struct wclass *cls, uint16_t layout)
{
    struct window *w = calloc(1, sizeof *w);
    *w = (struct window){ next_handle += 4, thread, foreign, cls, layout, windows };
    return windows = w;
}

/* The installed layouts and the first program's window, holding the first of them, in front. */
__attribute__((constructor)) static void start(void)
{
    pthread_condattr_t attributes;
    pthread_condattr_init(&attributes);
    pthread_condattr_setclock(&attributes, CLOCK_MONOTONIC);
    pthread_cond_init(&changed, &attributes);
    const char *list = getenv("STUB_KEYBOARD_LAYOUTS");
    for (char *end; list && *list && layout_count < 16; list = *end ? end + 1 : end) {
        unsigned long id = strtoul(list, &end, 16);
        if (end == list) break;
        layouts[layout_count++] = (uint16_t)id;
    }
    if (layout_count == 0) { layouts[0] = 0x0409; layouts[1] = 0x0419; layout_count = 2; }
    foreground = create_window(next_foreign_thread++, 1, NULL, layouts[0]);
}

static struct queue *queue_of(pid_t thread)
{
    struct queue *q = queues;
    while (q && q->thread != thread) q = q->next;
    if (!q) { q = calloc(1, sizeof *q); q->thread = thread; q->next = queues; queues = q; }
    return q;
}

static struct window *find_window(uintptr_t handle)
{
    struct window *w = windows;
    while (w && w->handle != handle) w = w->next;
    return w;
}

/* A thread has one layout, which its windows hold; a thread with no window has the first one. */
static uint16_t layout_of(pid_t thread)
{
    uint16_t layout = layouts[0];
    for (struct window *w = windows; w; w = w->next)
        if (w->thread == thread) layout = w->layout;
    return layout;
}

/* A thread has one layout, so every window of the thread moves together. */
static void switch_layout(struct window *target, intptr_t request)
{
    int index = 0;
    while (index < layout_count && layouts[index] != target->layout) index++;
    uint16_t layout = request == HKL_NEXT ? layouts[(index + 1) % layout_count]
        : request == HKL_PREV ? layouts[(index + layout_count - 1) % layout_count]
        : (uint16_t)(request & 0xFFFF);
    for (struct window *w = windows; w; w = w->next)
        if (w->thread == target->thread) w->layout = layout;
}

static intptr_t call_hook(struct hook *h, KBDLLHOOKSTRUCT *data);

EXPORT int GetMessageW(MSG *msg, void *window, uint32_t min, uint32_t max)
{
    (void)window; (void)min; (void)max;
    pthread_mutex_lock(&lock);
    struct queue *q = queue_of(current_thread());
    for (;;) {
        struct key *k = q->keys;
        if (k) {
            /* Low-level hooks run on the hooking thread, inside its wait for messages. */
            q->keys = k->next;
            k->taken = 1;
            struct hook *h = hooks;
            pthread_mutex_unlock(&lock);
            intptr_t result = h ? call_hook(h, &k->data) : 0;
            pthread_mutex_lock(&lock);
            if (k->abandoned) free(k);
            else { k->result = result; k->done = 1; }
            pthread_cond_broadcast(&changed);
            continue;
        }
        if (q->head) {
            struct posted *p = q->head;
            q->head = p->next;
            if (!q->head) q->tail = NULL;
            *msg = p->msg;
            free(p);
            pthread_mutex_unlock(&lock);
            return 1;
        }
        if (q->quit) {
            q->quit = 0;
            *msg = (MSG){ .message = WM_QUIT, .wParam = (uintptr_t)q->quit_code };
            pthread_mutex_unlock(&lock);
            return 0;
        }
        uint64_t now = now_ms(), earliest = UINT64_MAX;
        for (struct timer *t = timers; t; t = t->next) {
            if (t->thread != q->thread) continue;
            if (t->due <= now) {
                t->due = now + t->interval;
                *msg = (MSG){ .message = WM_TIMER, .wParam = t->id, .lParam = (intptr_t)t->proc, .time = (uint32_t)now };
                pthread_mutex_unlock(&lock);
                return 1;
            }
            if (t->due < earliest) earliest = t->due;
        }
        wait_until(earliest);
    }
}

/* Nothing posts key messages here, so there is never a character to make. */
EXPORT int TranslateMessage(const MSG *msg) { (void)msg; return 0; }

EXPORT intptr_t DispatchMessageW(const MSG *msg)
{
    if (msg->message == WM_TIMER && msg->lParam) {
        ((TIMERPROC)msg->lParam)(msg->hwnd, WM_TIMER, msg->wParam, msg->time);
        return 0;
    }
    pthread_mutex_lock(&lock);
    struct window *w = find_window((uintptr_t)msg->hwnd);
    WNDPROC proc = w && w->cls ? w->cls->proc : NULL;
    pthread_mutex_unlock(&lock);
    return proc ? proc(msg->hwnd, msg->message, msg->wParam, msg->lParam) : 0;
}

EXPORT void PostQuitMessage(int code)
{
    pthread_mutex_lock(&lock);
    struct queue *q = queue_of(current_thread());
    q->quit = 1;
    q->quit_code = code;
    pthread_mutex_unlock(&lock);
}

EXPORT uintptr_t SetTimer(void *window, uintptr_t id, uint32_t elapse, TIMERPROC proc)
{
    (void)window;
    pthread_mutex_lock(&lock);
    pid_t thread = current_thread();
    struct timer *t = timers;
    while (t && !(id && t->id == id && t->thread == thread)) t = t->next;
    if (!t) { t = calloc(1, sizeof *t); t->id = id ? id : next_timer++; t->thread = thread; t->next = timers; timers = t; }
    t->interval = elapse;
    t->due = now_ms() + elapse;
    t->proc = proc;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return t->id;
}

EXPORT int KillTimer(void *window, uintptr_t id)
{
    (void)window;
    pthread_mutex_lock(&lock);
    struct timer **link = &timers;
    while (*link && (*link)->id != id) link = &(*link)->next;
    struct timer *t = *link;
    if (t) { *link = t->next; free(t); }
    pthread_mutex_unlock(&lock);
    return t != NULL;
}

/* Classes and messages share one range of atoms, from 0xC000, as on Windows. */
EXPORT uint32_t RegisterWindowMessageW(const uint16_t *name)
{
    pthread_mutex_lock(&lock);
    struct message_name *m = message_names;
    while (m && !text_equal(m->name, name)) m = m->next;
    if (!m) {
        m = malloc(sizeof *m);
        *m = (struct message_name){ text_copy(name), next_atom++, message_names };
        message_names = m;
    }
    pthread_mutex_unlock(&lock);
    return m->id;
}

static struct wclass **find_class(const uint16_t *name)
{
    struct wclass **link = &classes;
    while (*link && !text_equal((*link)->name, name)) link = &(*link)->next;
    return link;
}

EXPORT uint16_t RegisterClassExW(const WNDCLASSEXW *description)
{
    pthread_mutex_lock(&lock);
    struct wclass **link = find_class(description->lpszClassName);
    uint16_t atom = 0;
    if (!*link) {
        struct wclass *c = malloc(sizeof *c);
        *c = (struct wclass){ text_copy(description->lpszClassName), description->lpfnWndProc, classes };
        classes = c;
        atom = next_atom++;
    }
    pthread_mutex_unlock(&lock);
    return atom;
}

EXPORT int UnregisterClassW(const uint16_t *name, void *instance)
{
    (void)instance;
    pthread_mutex_lock(&lock);
    struct wclass **link = find_class(name), *c = *link;
    int busy = 0;
    for (struct window *w = windows; w; w = w->next) busy |= c && w->cls == c;
    if (c && !busy) { *link = c->next; free(c->name); free(c); }
    pthread_mutex_unlock(&lock);
    return c && !busy;
}

EXPORT void *CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName, uint32_t style,
    int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    (void)exStyle; (void)windowName; (void)style; (void)x; (void)y; (void)width; (void)height;
    (void)parent; (void)menu; (void)instance; (void)param;
    pthread_mutex_lock(&lock);
    struct wclass *c = *find_class(className);
    pid_t thread = current_thread();
    struct window *w = c ? create_window(thread, 0, c, layout_of(thread)) : NULL;
    pthread_mutex_unlock(&lock);
    return w ? (void *)w->handle : NULL;
}

EXPORT int DestroyWindow(void *handle)
{
    pthread_mutex_lock(&lock);
    struct window **link = &windows;
    while (*link && (*link)->handle != (uintptr_t)handle) link = &(*link)->next;
    struct window *w = *link;
    if (w) { *link = w->next; if (foreground == w) foreground = NULL; free(w); }
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

EXPORT intptr_t DefWindowProcW(void *handle, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    (void)wParam;
    if (message == WM_INPUTLANGCHANGEREQUEST) {
        pthread_mutex_lock(&lock);
        struct window *w = find_window((uintptr_t)handle);
        if (w) switch_layout(w, lParam);
        pthread_mutex_unlock(&lock);
    }
    return 0;
}

EXPORT void *FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
    (void)windowName;
    pthread_mutex_lock(&lock);
    struct window *w = windows;
    while (w && !(w->cls && className && text_equal(w->cls->name, className))) w = w->next;
    pthread_mutex_unlock(&lock);
    return w ? (void *)w->handle : NULL;
}

EXPORT int PostMessageW(void *handle, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    struct window *w = find_window((uintptr_t)handle);
    if (w && w->foreign) {
        /* The other program's window procedure leaves the request to DefWindowProc. */
        if (message == WM_INPUTLANGCHANGEREQUEST) switch_layout(w, lParam);
    } else if (w) {
        struct posted *p = calloc(1, sizeof *p);
        p->msg = (MSG){ .hwnd = handle, .message = message, .wParam = wParam, .lParam = lParam, .time = (uint32_t)now_ms() };
        struct queue *q = queue_of(w->thread);
        if (q->tail) q->tail->next = p; else q->head = p;
        q->tail = p;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

EXPORT void *GetForegroundWindow(void)
{
    pthread_mutex_lock(&lock);
    void *handle = foreground ? (void *)foreground->handle : NULL;
    pthread_mutex_unlock(&lock);
    return handle;
}

EXPORT uint32_t GetWindowThreadProcessId(void *handle, uint32_t *process)
{
    pthread_mutex_lock(&lock);
    struct window *w = find_window((uintptr_t)handle);
    pid_t thread = w ? w->thread : 0;
    pthread_mutex_unlock(&lock);
    if (process) *process = w ? (uint32_t)getpid() : 0;
    return (uint32_t)thread;
}

EXPORT intptr_t GetKeyboardLayout(uint32_t thread)
{
    pthread_mutex_lock(&lock);
    uint16_t layout = layout_of(thread ? (pid_t)thread : current_thread());
    pthread_mutex_unlock(&lock);
    return (intptr_t)layout << 16 | layout;
}

EXPORT int AllowSetForegroundWindow(uint32_t process) { (void)process; return 1; }

EXPORT void *SetWindowsHookExW(int kind, HOOKPROC proc, void *module, uint32_t thread)
{
    (void)module; (void)thread;
    if (kind != WH_KEYBOARD_LL) return NULL;
    pthread_mutex_lock(&lock);
    struct hook *h = malloc(sizeof *h);
    *h = (struct hook){ next_handle += 4, current_thread(), proc, hooks };
    hooks = h;
    pthread_mutex_unlock(&lock);
    return (void *)h->handle;
}

EXPORT int UnhookWindowsHookEx(void *handle)
{
    pthread_mutex_lock(&lock);
    struct hook **link = &hooks;
    while (*link && (*link)->handle != (uintptr_t)handle) link = &(*link)->next;
    struct hook *h = *link;
    if (h) { *link = h->next; free(h); }
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

static intptr_t call_hook(struct hook *h, KBDLLHOOKSTRUCT *data)
{
    uintptr_t message = data->flags & LLKHF_UP ? WM_KEYUP : WM_KEYDOWN;
    return h->proc(0, message, (intptr_t)data);
}

/* The hooks form a chain from the newest; the last one's answer lets the key pass. */
EXPORT intptr_t CallNextHookEx(void *handle, int code, uintptr_t wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    struct hook *h = hooks;
    while (h && h->handle != (uintptr_t)handle) h = h->next;
    HOOKPROC next = h && h->next ? h->next->proc : NULL;
    pthread_mutex_unlock(&lock);
    return next ? next(code, wParam, lParam) : 0;
}

/* The user brings another program's window, with its own layout, to the foreground. */
EXPORT void *StubBringWindowToForeground(uint16_t layout)
{
    pthread_mutex_lock(&lock);
    foreground = create_window(next_foreign_thread++, 1, NULL, layout);
    void *handle = (void *)foreground->handle;
    pthread_mutex_unlock(&lock);
    return handle;
}

/*
 * The user presses (up = 0) or releases a key. The newest hook sees it on its own thread, and the
 * caller waits for its answer as a sending thread does on Windows, up to a time-out after which
 * the key passes. Returns 1 when the key reached the system, 0 when a hook swallowed it.
 */
EXPORT int StubPressKey(uint32_t virtualKey, int up)
{
    KBDLLHOOKSTRUCT data = { virtualKey, 0, up ? LLKHF_UP : 0, (uint32_t)now_ms(), 0 };
    pthread_mutex_lock(&lock);
    struct hook *h = hooks;
    if (!h || h->thread == current_thread()) {
        pthread_mutex_unlock(&lock);
        return h ? call_hook(h, &data) == 0 : 1;
    }
    struct key *k = calloc(1, sizeof *k), **link = &queue_of(h->thread)->keys;
    k->data = data;
    while (*link) link = &(*link)->next;
    *link = k;
    pthread_cond_broadcast(&changed);
    uint64_t deadline = now_ms() + HOOK_TIMEOUT_MS;
    while (!k->done && now_ms() < deadline) wait_until(deadline);
    int passed = 1;
    if (k->done) { passed = k->result == 0; free(k); }
    else if (k->taken) k->abandoned = 1;
    else {
        for (link = &queue_of(h->thread)->keys; *link != k; link = &(*link)->next) {}
        *link = k->next;
        free(k);
    }
    pthread_mutex_unlock(&lock);
    return passed;
}

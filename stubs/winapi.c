/*
 * libwinapi.so -- for Linux/Mono only; never built or used on Windows. IPFilter.exe.config's
 * dllmap sends kernel32.dll, advapi32.dll and iphlpapi.dll here. It holds:
 *  - a plain stand-in for the Windows service manager (services live in this process only),
 *  - a plain stand-in for the IPFilter driver's device: it filters nothing, it serves packet,
 *    log and black-list records read from the text file named by IPFILTER_TRAFFIC,
 * both there only so that the program's code runs, and
 *  - a working replacement of the iphlpapi owner tables (AllocateAndGet{Tcp,Udp}ExTableFromStack),
 *    built from /proc/net/tcp, /proc/net/udp and /proc/[pid]/fd, and freed by HeapFree.
 * Failures leave the Win32 error in errno, where Mono's SetLastError picks it up. All state is
 * static and guarded by one mutex: the poll thread and the UI thread call at the same time.
 * Build: gcc -shared -fPIC -O2 -Wall -o libwinapi.so stubs/winapi.c -lpthread
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

enum {
	ERROR_INVALID_FUNCTION = 1, ERROR_FILE_NOT_FOUND = 2, ERROR_TOO_MANY_OPEN_FILES = 4,
	ERROR_INVALID_HANDLE = 6, ERROR_NOT_ENOUGH_MEMORY = 8, ERROR_NOT_SUPPORTED = 50,
	ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_INVALID_NAME = 123,
	ERROR_INVALID_SERVICE_CONTROL = 1052, ERROR_SERVICE_ALREADY_RUNNING = 1056,
	ERROR_SERVICE_DOES_NOT_EXIST = 1060, ERROR_SERVICE_NOT_ACTIVE = 1062,
	ERROR_SERVICE_EXISTS = 1073
};

/* IOCTL codes of the IPFilter driver, as in MainForm.cs. */
enum {
	START_FILTER = 1126310080, STOP_FILTER = 1126310084, FILTER_STATUS = 1126326472,
	APPLY_BLACKLIST = 1126342860, APPLY_FILTER = 1126342868,
	FILTER_STAT = 1126310096, GET_NEXT_LOG = 1126326492,
	GET_REGISTRY_PATH = 1126326496, GET_NEXT_PACKET = 1126326500, BLACKLIST_STAT = 1126310124
};

#define INVALID_HANDLE_VALUE ((void *)-1)
#define SERVICE_CONTROL_STOP 1
#define MAX_SERVICES 16
#define MAX_HANDLES 64
#define MAX_NAME 256            /* UTF-16 units of a service name */
#define MAX_PATH_BYTES 4096     /* UTF-8 bytes of a binary path */
#define PACKET_QUEUE 4096
#define LOG_QUEUE 1024
#define LOG_SIZE 513            /* 256 bytes name, 1 byte pass flag, 256 bytes description */
#define MAX_RULES 4096          /* highest rule number accepted in a packet line */
#define MAX_BLACKLIST 65536     /* black-list entries counted */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned serial;         /* source of service ids and driver load ids */
static int scm_marker, heap_marker;

static struct service {
	unsigned id;            /* 0: free slot */
	unsigned load;          /* id of the current load while started, else 0 */
	WCHAR name[MAX_NAME + 1];
	char path[MAX_PATH_BYTES];
} services[MAX_SERVICES];

enum { H_FREE, H_SERVICE, H_DEVICE };
static struct handle {
	int kind, slot;
	unsigned id;            /* service id (H_SERVICE) or load id (H_DEVICE) */
} handles[MAX_HANDLES];

/* The loaded driver; zeroed when it is unloaded. */
static struct {
	int running;
	uint32_t packets[PACKET_QUEUE][8];
	unsigned p_head, p_count;
	uint8_t logs[LOG_QUEUE][LOG_SIZE];
	unsigned l_head, l_count;
	uint64_t dropped, passed, by_default, total, bl_total;
	uint64_t rule_hits[MAX_RULES + 1];
	uint64_t bl_hits[MAX_BLACKLIST];
} drv;

/* Traffic file read position; kept across loads: lines read once are consumed. */
static char traffic_path[MAX_PATH_BYTES];
static off_t traffic_off;
static int traffic_skip;        /* inside an over-long line, skipped up to its end */
static char read_buf[65536];

/* ---- little helpers ---- */

static void put16(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; }
static void put32(uint8_t *p, uint32_t v) { put16(p, v); put16(p + 2, v >> 16); }
static void put64(uint8_t *p, uint64_t v) { put32(p, (uint32_t)v); put32(p + 4, v >> 32); }
static uint64_t get64(const uint8_t *p)
{
	uint64_t v = 0;
	for (int i = 7; i >= 0; i--)
		v = v << 8 | p[i];
	return v;
}

static int wlen(const WCHAR *s) { int n = 0; while (s[n]) n++; return n; }
static WCHAR wlower(WCHAR c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }
static int wieq(const WCHAR *a, const WCHAR *b)
{
	while (*a && wlower(*a) == wlower(*b))
		a++, b++;
	return wlower(*a) == wlower(*b);
}

/* UTF-16 to NUL-terminated UTF-8; -1 when it does not fit. */
static int to_utf8(const WCHAR *s, char *out, size_t cap)
{
	size_t n = 0;
	for (; *s; s++) {
		uint32_t c = *s;
		unsigned char b[4];
		int k;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		else if (c >= 0xD800 && c < 0xE000)
			c = 0xFFFD;
		if (c < 0x80) { b[0] = c; k = 1; }
		else if (c < 0x800) { b[0] = 0xC0 | c >> 6; b[1] = 0x80 | (c & 0x3F); k = 2; }
		else if (c < 0x10000) { b[0] = 0xE0 | c >> 12; b[1] = 0x80 | (c >> 6 & 0x3F); b[2] = 0x80 | (c & 0x3F); k = 3; }
		else { b[0] = 0xF0 | c >> 18; b[1] = 0x80 | (c >> 12 & 0x3F); b[2] = 0x80 | (c >> 6 & 0x3F); b[3] = 0x80 | (c & 0x3F); k = 4; }
		if (n + k >= cap)
			return -1;
		memcpy(out + n, b, k);
		n += k;
	}
	out[n] = 0;
	return 0;
}

/* UTF-8 to at most max UTF-16 units (a pair is not split); bad bytes become U+FFFD. */
static int from_utf8(const unsigned char *s, int len, WCHAR *out, int max)
{
	int n = 0, i = 0;
	while (i < len) {
		uint32_t c = s[i];
		int k = c < 0x80 ? 0 : c >= 0xC2 && c < 0xE0 ? 1 : c >= 0xE0 && c < 0xF0 ? 2 : c >= 0xF0 && c < 0xF5 ? 3 : -1;
		int j = 1;
		if (k < 0)
			c = 0xFFFD;
		else if (k > 0) {
			c &= 0x3F >> k;
			for (; j <= k && i + j < len && (s[i + j] & 0xC0) == 0x80; j++)
				c = c << 6 | (s[i + j] & 0x3F);
			if (j <= k || (k == 2 && c < 0x800) || (k == 3 && (c < 0x10000 || c > 0x10FFFF)) || (c >= 0xD800 && c < 0xE000))
				c = 0xFFFD, j = 1;
		}
		i += j;
		if (c >= 0x10000) {
			if (n + 2 > max)
				break;
			out[n++] = 0xD800 + ((c - 0x10000) >> 10);
			out[n++] = 0xDC00 + (c & 0x3FF);
		} else {
			if (n + 1 > max)
				break;
			out[n++] = c;
		}
	}
	return n;
}

static int find_service(const WCHAR *name)
{
	for (int i = 0; i < MAX_SERVICES; i++)
		if (services[i].id && wieq(services[i].name, name))
			return i;
	return -1;
}

static struct handle *new_handle(int kind, int slot, unsigned id)
{
	for (int i = 0; i < MAX_HANDLES; i++)
		if (handles[i].kind == H_FREE) {
			handles[i].kind = kind, handles[i].slot = slot, handles[i].id = id;
			return &handles[i];
		}
	return NULL;
}

static struct handle *get_handle(void *h, int kind)
{
	uintptr_t p = (uintptr_t)h, b = (uintptr_t)handles;
	if (p < b || p >= b + sizeof handles || (p - b) % sizeof handles[0])
		return NULL;
	return ((struct handle *)h)->kind == kind ? h : NULL;
}

/* The service of a service handle, or NULL when the handle is bad or its service deleted. */
static struct service *get_service(void *h)
{
	struct handle *hd = get_handle(h, H_SERVICE);
	if (!hd || services[hd->slot].id != hd->id)
		return NULL;
	return &services[hd->slot];
}

/* Ends a call: a failure leaves its Win32 error in errno. */
static int done(int err)
{
	if (err)
		errno = err;
	return !err;
}

static void unload(struct service *s)
{
	s->load = 0;
	memset(&drv, 0, sizeof drv);
}

/* ---- service manager ---- */

void *OpenSCManagerW(const WCHAR *machine, const WCHAR *database, uint32_t access)
{
	return &scm_marker;
}

void *CreateServiceW(void *scm, const WCHAR *name, const WCHAR *display, uint32_t access,
	uint32_t type, uint32_t start, uint32_t error_control, const WCHAR *path,
	const WCHAR *group, uint32_t *tag, const WCHAR *deps, const WCHAR *user, const WCHAR *password)
{
	struct handle *hd = NULL;
	int err = 0, slot = -1;
	pthread_mutex_lock(&lock);
	if (scm != &scm_marker)
		err = ERROR_INVALID_HANDLE;
	else if (!name || !*name || wlen(name) > MAX_NAME)
		err = ERROR_INVALID_NAME;
	else if (!path || !*path)
		err = ERROR_INVALID_PARAMETER;
	else if (find_service(name) >= 0)
		err = ERROR_SERVICE_EXISTS;
	else {
		for (int i = 0; i < MAX_SERVICES && slot < 0; i++)
			if (!services[i].id)
				slot = i;
		if (slot < 0)
			err = ERROR_NOT_ENOUGH_MEMORY;
		else if (to_utf8(path, services[slot].path, sizeof services[slot].path))
			err = ERROR_INVALID_PARAMETER;
		else if (!(hd = new_handle(H_SERVICE, slot, ++serial)))
			err = ERROR_NOT_ENOUGH_MEMORY;
		else {
			struct service *s = &services[slot];
			s->id = hd->id, s->load = 0;
			memcpy(s->name, name, (wlen(name) + 1) * sizeof *name);
		}
	}
	pthread_mutex_unlock(&lock);
	done(err);
	return hd;
}

void *OpenServiceW(void *scm, const WCHAR *name, uint32_t access)
{
	struct handle *hd = NULL;
	int err = 0, slot;
	pthread_mutex_lock(&lock);
	if (scm != &scm_marker)
		err = ERROR_INVALID_HANDLE;
	else if (!name || !*name)
		err = ERROR_INVALID_NAME;
	else if ((slot = find_service(name)) < 0)
		err = ERROR_SERVICE_DOES_NOT_EXIST;
	else if (!(hd = new_handle(H_SERVICE, slot, services[slot].id)))
		err = ERROR_NOT_ENOUGH_MEMORY;
	pthread_mutex_unlock(&lock);
	done(err);
	return hd;
}

BOOL StartServiceW(void *h, uint32_t argc, const WCHAR **argv)
{
	struct service *s;
	struct stat st;
	int err = 0;
	pthread_mutex_lock(&lock);
	if (!(s = get_service(h)))
		err = ERROR_INVALID_HANDLE;
	else if (s->load)
		err = ERROR_SERVICE_ALREADY_RUNNING;
	else if (stat(s->path, &st) || !S_ISREG(st.st_mode))
		err = ERROR_FILE_NOT_FOUND;
	else
		s->load = ++serial;
	pthread_mutex_unlock(&lock);
	return done(err);
}

BOOL ControlService(void *h, uint32_t control, uint32_t *status)
{
	struct service *s;
	int err = 0;
	pthread_mutex_lock(&lock);
	if (!(s = get_service(h)))
		err = ERROR_INVALID_HANDLE;
	else if (control != SERVICE_CONTROL_STOP)
		err = ERROR_INVALID_SERVICE_CONTROL;
	else if (!s->load)
		err = ERROR_SERVICE_NOT_ACTIVE;
	else
		unload(s);
	pthread_mutex_unlock(&lock);
	return done(err);
}

BOOL DeleteService(void *h)
{
	struct service *s;
	int err = 0;
	pthread_mutex_lock(&lock);
	if (!(s = get_service(h)))
		err = ERROR_INVALID_HANDLE;
	else {
		if (s->load)
			unload(s);
		s->id = 0;
	}
	pthread_mutex_unlock(&lock);
	return done(err);
}

static BOOL close_handle(void *h, int kind)
{
	struct handle *hd;
	pthread_mutex_lock(&lock);
	if ((hd = get_handle(h, kind)))
		hd->kind = H_FREE;
	pthread_mutex_unlock(&lock);
	return done(hd ? 0 : ERROR_INVALID_HANDLE);
}

BOOL CloseServiceHandle(void *h)
{
	return h == &scm_marker || close_handle(h, H_SERVICE);
}

/* ---- the driver's device ---- */

void *CreateFileW(const WCHAR *name, uint32_t access, uint32_t share, void *security,
	uint32_t disposition, uint32_t flags, void *template_file)
{
	struct handle *hd = NULL;
	int err = ERROR_FILE_NOT_FOUND, slot;
	pthread_mutex_lock(&lock);
	if (name && name[0] == '\\' && name[1] == '\\' && name[2] == '.' && name[3] == '\\'
	    && (slot = find_service(name + 4)) >= 0 && services[slot].load)
		err = (hd = new_handle(H_DEVICE, slot, services[slot].load)) ? 0 : ERROR_TOO_MANY_OPEN_FILES;
	pthread_mutex_unlock(&lock);
	return done(err) ? hd : INVALID_HANDLE_VALUE;
}

BOOL CloseHandle(void *h)
{
	return close_handle(h, H_DEVICE);
}

static int parse_u32(const char *s, uint32_t max, uint32_t *v)
{
	char *end;
	unsigned long long x;
	if (*s < '0' || *s > '9')
		return 0;
	errno = 0;
	x = strtoull(s, &end, 10);
	if (*end || errno || x > max)
		return 0;
	*v = x;
	return 1;
}

/* Dotted IPv4 as a uint32 with the first octet in the lowest byte. */
static int parse_ip(const char *s, uint32_t *v)
{
	struct in_addr a;
	const uint8_t *b = (const uint8_t *)&a.s_addr;
	if (inet_pton(AF_INET, s, &a) != 1)
		return 0;
	*v = b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
	return 1;
}

/* Sorts one traffic line into the queues; unknown or malformed lines are skipped. */
static void take_line(char *line)
{
	char *f[10];
	uint32_t v[8];
	int n = 1;
	if (!strncmp(line, "log ", 4)) {
		char *name = line + 6, *bar;
		uint8_t *rec;
		WCHAR w[128];
		int k;
		if ((line[4] != '0' && line[4] != '1') || line[5] != ' ' || !(bar = strchr(name, '|'))
		    || drv.l_count == LOG_QUEUE)
			return;
		rec = drv.logs[(drv.l_head + drv.l_count++) % LOG_QUEUE];
		memset(rec, 0, LOG_SIZE);
		k = from_utf8((const uint8_t *)name, bar - name, w, 127);
		for (int i = 0; i < k; i++)
			put16(rec + 2 * i, w[i]);
		rec[256] = line[4] == '1';
		strncpy((char *)rec + 257, bar + 1, 255);
		return;
	}
	for (f[0] = line; *line; line++)
		if (*line == ' ') {
			if (n == 10)
				return;
			*line = 0;
			f[n++] = line + 1;
		}
	if (n == 2 && !strcmp(f[0], "blacklist")) {
		if (parse_u32(f[1], MAX_BLACKLIST - 1, &v[0]))
			drv.bl_hits[v[0]]++, drv.bl_total++;
		return;
	}
	if (n != 10 || strcmp(f[0], "packet") || drv.p_count == PACKET_QUEUE)
		return;
	if (!parse_ip(f[1], &v[0]) || !parse_ip(f[2], &v[1]) || !parse_u32(f[3], 65535, &v[2])
	    || !parse_u32(f[4], 65535, &v[3]) || !parse_u32(f[5], UINT32_MAX, &v[4])
	    || !parse_u32(f[6], UINT32_MAX, &v[5]) || !parse_u32(f[7], MAX_RULES, &v[6])
	    || !parse_u32(f[8], 255, &v[7]))
		return;
	if (!strcmp(f[9], "pass"))
		v[7] |= 1 << 16;
	else if (strcmp(f[9], "drop"))
		return;
	memcpy(drv.packets[(drv.p_head + drv.p_count++) % PACKET_QUEUE], v, sizeof drv.packets[0]);
}

/* Reads the complete lines appended to $IPFILTER_TRAFFIC since the last read. */
static void read_traffic(void)
{
	const char *p = getenv("IPFILTER_TRAFFIC");
	const ssize_t cap = sizeof read_buf - 1;
	struct stat st;
	int fd;
	if (!p || !*p || strlen(p) >= sizeof traffic_path)
		return;
	if (strcmp(p, traffic_path)) {          /* another file: start at its beginning */
		strcpy(traffic_path, p);
		traffic_off = 0, traffic_skip = 0;
	}
	if (stat(p, &st) || !S_ISREG(st.st_mode) || st.st_size == traffic_off)
		return;
	if ((fd = open(p, O_RDONLY | O_CLOEXEC)) < 0)
		return;
	for (;;) {
		ssize_t got = pread(fd, read_buf, cap, traffic_off);
		char *s = read_buf, *end = read_buf + got, *nl;
		if (got <= 0)
			break;
		while ((nl = memchr(s, '\n', end - s))) {
			*nl = 0;
			if (nl > s && nl[-1] == '\r')
				nl[-1] = 0;
			if (!traffic_skip)
				take_line(s);
			traffic_skip = 0;
			s = nl + 1;
		}
		if (s == read_buf && got == cap)        /* over-long line: skip it */
			traffic_skip = 1, s = end;
		traffic_off += s - read_buf;
		if (got < cap)
			break;
	}
	close(fd);
}

static int device_io(void *h, uint32_t code, const uint8_t *in, uint32_t in_len,
	uint8_t *out, uint32_t out_len, uint32_t *n)
{
	static const char prefix[] = "\\REGISTRY\\MACHINE\\SYSTEM\\CurrentControlSet\\Services\\";
	struct handle *hd = get_handle(h, H_DEVICE);
	struct service *s;
	if (!hd || services[hd->slot].load != hd->id)
		return ERROR_INVALID_HANDLE;
	s = &services[hd->slot];
	if (in_len && !in)
		return ERROR_INVALID_PARAMETER;
	if (!out)
		out_len = 0;
	if (drv.running)
		read_traffic();
	switch (code) {
	case START_FILTER: drv.running = 1; return 0;
	case STOP_FILTER: drv.running = 0; return 0;
	case APPLY_BLACKLIST: case APPLY_FILTER: return 0;
	case FILTER_STATUS:
		if (out_len < 4)
			return ERROR_INSUFFICIENT_BUFFER;
		put32(out, drv.running);
		*n = 4;
		return 0;
	case GET_REGISTRY_PATH: {
		int pl = sizeof prefix - 1, nl = wlen(s->name);
		if (out_len < 2 * (uint32_t)(pl + nl))
			return ERROR_INSUFFICIENT_BUFFER;
		for (int i = 0; i < pl; i++)
			put16(out + 2 * i, prefix[i]);
		for (int i = 0; i < nl; i++)
			put16(out + 2 * (pl + i), s->name[i]);
		*n = 2 * (pl + nl);
		return 0;
	}
	case GET_NEXT_PACKET: {
		uint32_t *w = drv.packets[drv.p_head];
		if (out_len < 32)
			return ERROR_INSUFFICIENT_BUFFER;
		if (!drv.p_count)
			return 0;
		drv.p_head = (drv.p_head + 1) % PACKET_QUEUE, drv.p_count--;
		for (int i = 0; i < 8; i++)
			put32(out + 4 * i, w[i]);
		drv.total++;
		if (w[7] >> 16)
			drv.passed++;
		else
			drv.dropped++;
		if (w[6])
			drv.rule_hits[w[6]]++;
		else
			drv.by_default++;
		*n = 32;
		return 0;
	}
	case GET_NEXT_LOG:
		if (out_len < LOG_SIZE)
			return ERROR_INSUFFICIENT_BUFFER;
		if (!drv.l_count)
			return 0;
		memcpy(out, drv.logs[drv.l_head], LOG_SIZE);
		drv.l_head = (drv.l_head + 1) % LOG_QUEUE, drv.l_count--;
		*n = LOG_SIZE;
		return 0;
	case FILTER_STAT: {
		uint64_t st[9] = { drv.dropped, drv.passed, drv.by_default, drv.total, 0, 0, drv.bl_total, 0, 0 };
		if (in_len && in_len < 8)
			return ERROR_INVALID_PARAMETER;
		if (out_len < sizeof st)
			return ERROR_INSUFFICIENT_BUFFER;
		if (in_len) {
			uint64_t p = get64(in);
			st[8] = drv.by_default;
			if (p < MAX_RULES) {
				st[7] = drv.rule_hits[p + 1];
				for (uint64_t r = p + 2; r <= MAX_RULES; r++)
					st[8] += drv.rule_hits[r];
			}
		}
		for (int i = 0; i < 9; i++)
			put64(out + 8 * i, st[i]);
		*n = sizeof st;
		return 0;
	}
	case BLACKLIST_STAT: {
		uint64_t e;
		if (in_len < 8)
			return ERROR_INVALID_PARAMETER;
		if (out_len < 8)
			return ERROR_INSUFFICIENT_BUFFER;
		e = get64(in);
		put64(out, e < MAX_BLACKLIST ? drv.bl_hits[e] : 0);
		*n = 8;
		return 0;
	}
	}
	return ERROR_INVALID_FUNCTION;
}

BOOL DeviceIoControl(void *h, uint32_t code, void *in, uint32_t in_len, void *out,
	uint32_t out_len, uint32_t *returned, void *overlapped)
{
	uint32_t n = 0;
	int err;
	pthread_mutex_lock(&lock);
	err = device_io(h, code, in, in_len, out, out_len, &n);
	pthread_mutex_unlock(&lock);
	if (returned)
		*returned = err ? 0 : n;
	return done(err);
}

/* ---- iphlpapi owner tables and the process heap ---- */

struct sock {
	uint32_t f[6];                  /* the row as the caller reads it */
	unsigned long inode;
	int owned;
};

/* Linux TCP states (1 ESTABLISHED .. 12 NEW_SYN_RECV) as MIB_TCP_STATE values. */
static const uint8_t tcp_state[13] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9, 4 };

/* Sets the pid field of each row whose socket inode is held open by a process. */
static void find_owners(struct sock *rows, int n, int pid_field)
{
	DIR *d = opendir("/proc"), *fds;
	struct dirent *e, *fe;
	int left = 0;
	for (int i = 0; i < n; i++)
		left += rows[i].inode != 0;
	while (d && left > 0 && (e = readdir(d))) {
		char path[300], target[64], *end;
		long pid = strtol(e->d_name, &end, 10);
		unsigned long inode;
		if (*end || pid <= 0)
			continue;
		snprintf(path, sizeof path, "/proc/%ld/fd", pid);
		if (!(fds = opendir(path)))
			continue;
		while (left > 0 && (fe = readdir(fds))) {
			ssize_t k;
			if (fe->d_name[0] == '.')
				continue;
			snprintf(path, sizeof path, "/proc/%ld/fd/%.200s", pid, fe->d_name);
			if ((k = readlink(path, target, sizeof target - 1)) <= 0)
				continue;
			target[k] = 0;
			if (sscanf(target, "socket:[%lu]", &inode) != 1)
				continue;
			for (int i = 0; i < n; i++)
				if (rows[i].inode == inode && !rows[i].owned)
					rows[i].f[pid_field] = pid, rows[i].owned = 1, left--;
		}
		closedir(fds);
	}
	if (d)
		closedir(d);
}

/* The rows come in /proc's order; the order flag is ignored. */
static uint32_t get_table(void **table, int tcp, uint32_t family)
{
	FILE *f;
	char line[512];
	struct sock *rows = NULL, *r;
	int n = 0, cap = 0, width = tcp ? 6 : 3;
	uint32_t *out;
	if (!table)
		return ERROR_INVALID_PARAMETER;
	*table = NULL;
	if (family != AF_INET)
		return ERROR_INVALID_PARAMETER;
	if (!(f = fopen(tcp ? "/proc/net/tcp" : "/proc/net/udp", "re")))
		return ERROR_NOT_SUPPORTED;
	if (!fgets(line, sizeof line, f))       /* header */
		line[0] = 0;
	while (fgets(line, sizeof line, f)) {
		unsigned la, lp, ra, rp, st;
		unsigned long inode;
		if (sscanf(line, " %*d: %x:%x %x:%x %x %*x:%*x %*x:%*x %*x %*u %*u %lu",
			   &la, &lp, &ra, &rp, &st, &inode) != 6)
			continue;
		if (n == cap) {
			struct sock *m = realloc(rows, (cap = cap ? 2 * cap : 64) * sizeof *rows);
			if (!m) {
				free(rows);
				fclose(f);
				return ERROR_NOT_ENOUGH_MEMORY;
			}
			rows = m;
		}
		r = &rows[n++];
		memset(r, 0, sizeof *r);
		r->inode = inode;
		if (tcp) {
			r->f[0] = st < 13 ? tcp_state[st] : 0;
			r->f[1] = la, r->f[2] = htons(lp), r->f[3] = ra, r->f[4] = htons(rp);
		} else
			r->f[0] = la, r->f[1] = htons(lp);
	}
	fclose(f);
	find_owners(rows, n, width - 1);
	if (!(out = malloc(4 + (size_t)n * width * 4))) {
		free(rows);
		return ERROR_NOT_ENOUGH_MEMORY;
	}
	out[0] = n;
	for (int i = 0; i < n; i++)
		memcpy(out + 1 + i * width, rows[i].f, width * 4);
	free(rows);
	*table = out;
	return 0;
}

uint32_t AllocateAndGetTcpExTableFromStack(void **table, BOOL order, void *heap, uint32_t flags, uint32_t family)
{
	return get_table(table, 1, family);
}

uint32_t AllocateAndGetUdpExTableFromStack(void **table, BOOL order, void *heap, uint32_t flags, uint32_t family)
{
	return get_table(table, 0, family);
}

void *GetProcessHeap(void)
{
	return &heap_marker;
}

/* The tables above come from malloc, whichever heap the caller names. */
BOOL HeapFree(void *heap, uint32_t flags, void *mem)
{
	free(mem);
	return 1;
}

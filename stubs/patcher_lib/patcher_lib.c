/*
 * STAND-IN: a small working replacement for the outside native patcher library
 * (patcher_lib.dll) that Solid.Patcher wraps. It is not that library. It exports every
 * PatcherLib_* function that Solid.Patcher/src/Patcher.cs imports, with the same
 * signatures, Cdecl calling convention and struct layouts, and does the work with libcurl
 * (http:// and file:// URLs). Built with gcc as an ELF shared object named patcher_lib.dll so
 * that Mono's DllImport finds it beside Solid.Patcher.dll.
 *
 * A package URL serves a plain-text descriptor: the first line is the version as eight digits,
 * then one line a file, "<sha1> <size> <relative path>", each file fetched from the
 * descriptor's folder plus its relative path. A package list is a text file of
 * "<name> <package url> <output path>" lines. A download's meta file has the descriptor format.
 *
 * All work happens inside PatcherLib_ProcessEvents, one step a call, and every callback is
 * raised there, on the calling thread, with the user handle.
 */
#include <curl/curl.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* Solid.Patcher's enums */
enum { ERR_COPY, ERR_RETRIEVE_PACKAGE, ERR_DATA_FORMAT, ERR_DOWNLOAD };
enum { ST_INVALID, ST_IDLE, ST_PREPARE, ST_DOWNLOAD, ST_WAIT_FOR_LIVE, ST_PRE_PROCESS,
	ST_ALLOW_RESTART, ST_PERFORM_RESTART, ST_PROCESS, ST_POST_PROCESS, ST_SAVE,
	ST_TASK_COMPLETE, ST_ALL_TASKS_COMPLETE, ST_FAILED };
enum { PL_INVALID, PL_INITIALIZING, PL_UPDATING, PL_UPDATE_COMPLETE, PL_FAILURE };
enum { DL_INVALID, DL_INITIALIZE, DL_PREPARE, DL_DOWNLOAD, DL_COMPLETE, DL_FAILED };
enum { PT_PROGRESSIVE = 1 };
enum { DT_REQUIRED = 1 };

/* Solid.Patcher's structs, laid out as its marshaler lays them out (BOOL is 4 bytes). */
typedef struct {
	uint32_t CacheSize;
	int32_t RandomPortMin;
	int32_t RandomPortMax;
	int32_t RateLimitEnabled;
	int64_t UploadRate;
	int64_t DownloadRate;
	int32_t ConfigureFirewall;
} PatcherOptions;

typedef struct {
	int32_t BitBaseActive;
	int32_t WebBaseActive;
	char RestartCommandLine[1024];
} PatcherPackageOptions;

typedef struct {
	int32_t PatcherState;
	char CurrentName[80];
	int32_t CurrentVersion;
	char TargetName[80];
	int32_t TargetVersion;
	int32_t TargetDescriptorType;
	int32_t PackageType;
	int32_t Active;
	uint64_t TotalBytes;
	uint64_t DownloadBytesLeft;
	uint64_t ScanBytesLeft;
	uint64_t CopyBytesTotal;
	uint64_t CopyBytesLeft;
	double MaxIncoming;
	double AverageIncoming;
	double CurrentIncoming;
	uint64_t BytesRead;
	uint64_t BytesSent;
} PatcherStatus;

typedef struct {
	int32_t PackageType;
	char CurrentName[80];
	int32_t CurrentVersion;
	char AvailableName[80];
	int32_t AvailableVersion;
} PatcherUpdateAvailableParam;

typedef struct {
	int32_t PackageType;
	int32_t NewState;
	int32_t OldState;
	PatcherStatus PatcherStatus;
} PatcherStateChangeParam;

typedef struct {
	char DownloadPath[320];
	char ProcessPath[320];
} PatcherProcessParam;

typedef struct {
	char PackageListName[320];
	char PackageName[320];
	int32_t State;
	PatcherStatus PatcherStatus;
} PatcherPackageListStatusParam;

typedef struct {
	char ReferenceUrl[320];
	char AdditionalInfo[320];
} PatcherMaintenanceOptionsParam;

typedef struct {
	int32_t State;
	int32_t Active;
	uint64_t TotalBytes;
	uint64_t BytesLeft;
	double MaxIncoming;
	double AverageIncoming;
	double CurrentIncoming;
	uint64_t BytesRead;
	uint64_t BytesSent;
	int32_t CheckCurrentPiece;
	int32_t TotalPieces;
	int32_t PieceLength;
} DownloadStatus;

typedef struct {
	char Name[320];
	uint64_t Size;
	uint64_t BytesLeft;
	int32_t Complete;
} PatcherFileInfo;

typedef void (*StateChangeCb)(const char *, int, PatcherStateChangeParam);
typedef void (*StatusCb)(const char *, int, PatcherStatus);
typedef void (*UpdateAvailableCb)(const char *, int, int *, PatcherUpdateAvailableParam);
typedef void (*AllowRestartCb)(const char *, int, int *);
typedef void (*PerformRestartCb)(int);
typedef void (*PreProcessCb)(const char *, int, int *, int *, int *, PatcherProcessParam);
typedef void (*PostProcessCb)(const char *, int, int *, PatcherProcessParam);
typedef void (*LogCb)(int, const char *, const char *);
typedef void (*ErrorCb)(int, int, const char *, const char *);
typedef void (*PackageListStatusCb)(int, PatcherPackageListStatusParam);
typedef void (*MaintenanceCb)(const char *, int, PatcherMaintenanceOptionsParam);
typedef void (*DownloadStatusCb)(const char *, int, DownloadStatus);

typedef struct {
	char sha1[41];
	uint64_t size;
	char *path;
	int done;
} FileEntry;

/* A parsed descriptor: its text, version and files. */
typedef struct {
	char *text;
	int version;
	FileEntry *files;
	int count;
	uint64_t total;
} Descriptor;

enum { KIND_PACKAGE, KIND_LIST, KIND_DOWNLOAD };

typedef struct Item {
	int kind;
	char name[320];
	char url[1024];
	char output[1024];
	char list[320];            /* the package list a package came from, or "" */
	PatcherPackageOptions options;
	int active;
	int state;
	int started;
	int copy, del;
	int current;               /* the next file to fetch */
	int installed_version;
	uint64_t bytes_read;
	Descriptor desc;
	struct Item *next;
} Item;

static pthread_mutex_t lock;
static pthread_once_t lock_once = PTHREAD_ONCE_INIT;
static PatcherOptions options;
static int user_handle;
static Item *items;

static StateChangeCb on_state_change;
static StatusCb on_status;
static UpdateAvailableCb on_update_available;
static AllowRestartCb on_allow_restart;
static PerformRestartCb on_perform_restart;
static PreProcessCb on_pre_process;
static PostProcessCb on_post_process;
static LogCb on_log;
static ErrorCb on_error;
static PackageListStatusCb on_package_list_status;
static MaintenanceCb on_maintenance;
static DownloadStatusCb on_download_status;

static void init_lock(void)
{
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&lock, &attr);
	curl_global_init(CURL_GLOBAL_DEFAULT);
}

static void enter(void)
{
	pthread_once(&lock_once, init_lock);
	pthread_mutex_lock(&lock);
}

static void leave(void)
{
	pthread_mutex_unlock(&lock);
}

static void copy_string(char *dest, size_t size, const char *src)
{
	snprintf(dest, size, "%s", src ? src : "");
}

static void now(char *buffer, size_t size)
{
	time_t t = time(NULL);
	strftime(buffer, size, "%H:%M:%S", localtime(&t));
}

static void log_line(const char *format, ...) __attribute__((format(printf, 1, 2)));
static void log_line(const char *format, ...)
{
	char time_text[16], message[1024];
	va_list args;
	if (!on_log)
		return;
	va_start(args, format);
	vsnprintf(message, sizeof message, format, args);
	va_end(args);
	now(time_text, sizeof time_text);
	on_log(user_handle, time_text, message);
}

static void raise_error(int type, const char *format, const char *detail)
{
	char time_text[16], message[1400];
	snprintf(message, sizeof message, format, detail);
	log_line("%s", message);
	if (!on_error)
		return;
	now(time_text, sizeof time_text);
	on_error(user_handle, type, time_text, message);
}

static void free_descriptor(Descriptor *d)
{
	int i;
	for (i = 0; i < d->count; i++)
		free(d->files[i].path);
	free(d->files);
	free(d->text);
	memset(d, 0, sizeof *d);
}

static void free_item(Item *item)
{
	free_descriptor(&item->desc);
	free(item);
}

/* The link that points at the named item, or the list's final NULL link. */
static Item **link_to(int kind, const char *name)
{
	Item **link;
	for (link = &items; *link; link = &(*link)->next)
		if ((*link)->kind == kind && name && strcmp((*link)->name, name) == 0)
			break;
	return link;
}

static Item *find(int kind, const char *name)
{
	return *link_to(kind, name);
}

static int forget(int kind, const char *name)
{
	Item **link = link_to(kind, name), *gone = *link;
	if (!gone)
		return 0;
	*link = gone->next;
	free_item(gone);
	return 1;
}

static void forget_all(void)
{
	while (items) {
		Item *gone = items;
		items = gone->next;
		free_item(gone);
	}
}

static Item *add(int kind, const char *name, const char *url, const char *output,
		const PatcherPackageOptions *package_options)
{
	Item *item;
	if (!name || !url)
		return NULL;
	forget(kind, name);
	item = calloc(1, sizeof *item);
	item->kind = kind;
	copy_string(item->name, sizeof item->name, name);
	copy_string(item->url, sizeof item->url, url);
	copy_string(item->output, sizeof item->output, output);
	if (package_options)
		item->options = *package_options;
	item->active = 1;
	/* Lists and downloads count their own states from Invalid. */
	item->state = kind == KIND_PACKAGE ? ST_IDLE : 0;
	/* With the old one forgotten, the name's link is the list's end. */
	*link_to(kind, name) = item;
	return item;
}

/* Fetching */

typedef struct {
	char *data;
	size_t size;
} Buffer;

static size_t to_buffer(char *data, size_t size, size_t count, void *user)
{
	Buffer *buffer = user;
	size_t n = size * count;
	buffer->data = realloc(buffer->data, buffer->size + n + 1);
	memcpy(buffer->data + buffer->size, data, n);
	buffer->size += n;
	buffer->data[buffer->size] = 0;
	return n;
}

static int fetch(const char *url, FILE *file, Buffer *buffer)
{
	CURLcode code;
	CURL *curl = curl_easy_init();
	if (!curl)
		return 0;
	curl_easy_setopt(curl, CURLOPT_URL, url);
	curl_easy_setopt(curl, CURLOPT_FAILONERROR, 1L);
	curl_easy_setopt(curl, CURLOPT_FOLLOWLOCATION, 1L);
	curl_easy_setopt(curl, CURLOPT_NOSIGNAL, 1L);
	if (file) {
		curl_easy_setopt(curl, CURLOPT_WRITEDATA, file);
	} else {
		curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, to_buffer);
		curl_easy_setopt(curl, CURLOPT_WRITEDATA, buffer);
	}
	code = curl_easy_perform(curl);
	curl_easy_cleanup(curl);
	return code == CURLE_OK;
}

static char *fetch_text(const char *url)
{
	Buffer buffer = { NULL, 0 };
	if (!fetch(url, NULL, &buffer)) {
		free(buffer.data);
		return NULL;
	}
	return buffer.data ? buffer.data : strdup("");
}

static void make_dirs(const char *path)
{
	char buffer[2048];
	char *p;
	copy_string(buffer, sizeof buffer, path);
	for (p = buffer + 1; *p; p++) {
		if (*p == '/') {
			*p = 0;
			mkdir(buffer, 0777);
			*p = '/';
		}
	}
	mkdir(buffer, 0777);
}

static void make_parent_dirs(const char *file)
{
	char buffer[2048];
	char *slash;
	copy_string(buffer, sizeof buffer, file);
	slash = strrchr(buffer, '/');
	if (slash && slash != buffer) {
		*slash = 0;
		make_dirs(buffer);
	}
}

/* Fetches url into path; the file is left whole or not at all. */
static int fetch_file(const char *url, const char *path)
{
	char part[2100];
	FILE *file;
	int ok;
	make_parent_dirs(path);
	snprintf(part, sizeof part, "%s.part", path);
	file = fopen(part, "wb");
	if (!file)
		return 0;
	ok = fetch(url, file, NULL);
	ok = (fclose(file) == 0) && ok;
	if (ok)
		ok = rename(part, path) == 0;
	else
		unlink(part);
	return ok;
}

static char *read_file(const char *path)
{
	FILE *file = fopen(path, "rb");
	Buffer buffer = { NULL, 0 };
	char chunk[4096];
	size_t n;
	if (!file)
		return NULL;
	while ((n = fread(chunk, 1, sizeof chunk, file)) > 0)
		to_buffer(chunk, 1, n, &buffer);
	fclose(file);
	return buffer.data ? buffer.data : strdup("");
}

static int write_file(const char *path, const char *text)
{
	FILE *file;
	make_parent_dirs(path);
	file = fopen(path, "wb");
	if (!file)
		return 0;
	fputs(text, file);
	return fclose(file) == 0;
}

static int copy_file(const char *from, const char *to)
{
	char chunk[65536];
	size_t n;
	int ok = 1;
	FILE *in = fopen(from, "rb"), *out;
	if (!in)
		return 0;
	make_parent_dirs(to);
	out = fopen(to, "wb");
	if (!out) {
		fclose(in);
		return 0;
	}
	while ((n = fread(chunk, 1, sizeof chunk, in)) > 0)
		if (fwrite(chunk, 1, n, out) != n)
			ok = 0;
	fclose(in);
	return (fclose(out) == 0) && ok;
}

/* The URL of a file beside the descriptor, with each path segment escaped. */
static void file_url(const char *descriptor_url, const char *path, char *url, size_t size)
{
	const char *slash = strrchr(descriptor_url, '/');
	size_t base = slash ? (size_t)(slash - descriptor_url) + 1 : 0;
	char *escaped;
	const char *segment = path;
	CURL *curl = curl_easy_init();
	snprintf(url, size, "%.*s", (int)base, descriptor_url);
	while (*segment) {
		size_t length = strcspn(segment, "/");
		escaped = curl_easy_escape(curl, segment, (int)length);
		strncat(url, escaped, size - strlen(url) - 1);
		curl_free(escaped);
		segment += length;
		if (*segment == '/') {
			strncat(url, "/", size - strlen(url) - 1);
			segment++;
		}
	}
	curl_easy_cleanup(curl);
}

/* Parses descriptor text; returns 0 when it is not a descriptor. */
static int parse_descriptor(char *text, Descriptor *d)
{
	char *copy, *line, *save = NULL;
	int first = 1;
	memset(d, 0, sizeof *d);
	d->text = text;
	copy = strdup(text);
	for (line = strtok_r(copy, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
		char sha1[64], *path;
		unsigned long long size;
		int used = 0;
		if (first) {
			if (strlen(line) != 8 || strspn(line, "0123456789") != 8)
				break;
			d->version = atoi(line);
			first = 0;
			continue;
		}
		if (sscanf(line, "%63s %llu %n", sha1, &size, &used) < 2 || used == 0 || strlen(sha1) != 40)
			break;
		path = line + used;
		d->files = realloc(d->files, (d->count + 1) * sizeof *d->files);
		memset(&d->files[d->count], 0, sizeof *d->files);
		copy_string(d->files[d->count].sha1, sizeof d->files[d->count].sha1, sha1);
		d->files[d->count].size = size;
		d->files[d->count].path = strdup(path);
		d->total += size;
		d->count++;
	}
	free(copy);
	if (first || line) {
		d->text = NULL;
		free_descriptor(d);
		return 0;
	}
	return 1;
}

static int descriptor_version(const char *text)
{
	return (text && strlen(text) >= 8) ? atoi(text) : 0;
}

/* Packages */

static void package_path(const Item *item, const char *suffix, char *path, size_t size)
{
	snprintf(path, size, "%s/%s%s", item->output, item->name, suffix);
}

static PatcherStatus status_of(const Item *item)
{
	PatcherStatus status;
	memset(&status, 0, sizeof status);
	status.PatcherState = item->state;
	copy_string(status.CurrentName, sizeof status.CurrentName, item->name);
	status.CurrentVersion = item->installed_version;
	copy_string(status.TargetName, sizeof status.TargetName, item->name);
	status.TargetVersion = item->desc.version;
	status.TargetDescriptorType = DT_REQUIRED;
	status.PackageType = PT_PROGRESSIVE;
	status.Active = item->active;
	status.TotalBytes = item->desc.total;
	status.DownloadBytesLeft = item->desc.total - item->bytes_read;
	status.CopyBytesTotal = item->desc.total;
	status.CopyBytesLeft = item->state > ST_PROCESS ? 0 : item->desc.total;
	status.BytesRead = item->bytes_read;
	return status;
}

static void list_status(Item *package, int state)
{
	PatcherPackageListStatusParam param;
	if (!on_package_list_status || !package->list[0])
		return;
	memset(&param, 0, sizeof param);
	copy_string(param.PackageListName, sizeof param.PackageListName, package->list);
	copy_string(param.PackageName, sizeof param.PackageName, package->name);
	param.State = state;
	param.PatcherStatus = status_of(package);
	on_package_list_status(user_handle, param);
}

static void move(Item *item, int state)
{
	PatcherStateChangeParam param;
	memset(&param, 0, sizeof param);
	param.PackageType = PT_PROGRESSIVE;
	param.OldState = item->state;
	param.NewState = state;
	item->state = state;
	param.PatcherStatus = status_of(item);
	log_line("%s: state %d -> %d", item->name, param.OldState, state);
	if (on_state_change)
		on_state_change(item->name, user_handle, param);
	list_status(item, state == ST_FAILED ? PL_FAILURE : PL_UPDATING);
}

static void fail(Item *item, int type, const char *format, const char *detail)
{
	raise_error(type, format, detail);
	move(item, ST_FAILED);
}

static int package_done(const Item *item)
{
	return item->state == ST_TASK_COMPLETE || item->state == ST_ALL_TASKS_COMPLETE
		|| item->state == ST_FAILED || (item->state == ST_IDLE && item->started);
}

static void step_prepare(Item *item)
{
	char path[2048], *text, *installed;
	int target;
	PatcherUpdateAvailableParam param;
	text = fetch_text(item->url);
	if (!text) {
		fail(item, ERR_RETRIEVE_PACKAGE, "Could not retrieve the package descriptor %s", item->url);
		return;
	}
	free_descriptor(&item->desc);
	if (!parse_descriptor(text, &item->desc)) {
		free(text);
		fail(item, ERR_DATA_FORMAT, "Not a package descriptor: %s", item->url);
		return;
	}
	package_path(item, ".version", path, sizeof path);
	installed = read_file(path);
	item->installed_version = descriptor_version(installed);
	if (installed && strcmp(installed, item->desc.text) == 0) {
		free(installed);
		log_line("%s is up to date", item->name);
		move(item, ST_TASK_COMPLETE);
		return;
	}
	free(installed);
	log_line("%s: update %d available", item->name, item->desc.version);
	if (on_update_available) {
		memset(&param, 0, sizeof param);
		param.PackageType = PT_PROGRESSIVE;
		copy_string(param.CurrentName, sizeof param.CurrentName, item->name);
		param.CurrentVersion = item->installed_version;
		copy_string(param.AvailableName, sizeof param.AvailableName, item->name);
		param.AvailableVersion = item->desc.version;
		target = item->desc.version;
		on_update_available(item->name, user_handle, &target, param);
	}
	item->current = 0;
	item->bytes_read = 0;
	move(item, ST_DOWNLOAD);
}

/* Fetches the next listed file into folder; on failure returns 0 with its URL in url. */
static int fetch_next(Item *item, const char *folder, char *url, size_t size)
{
	char path[4096];
	FileEntry *entry = &item->desc.files[item->current];
	snprintf(path, sizeof path, "%s/%s", folder, entry->path);
	file_url(item->url, entry->path, url, size);
	if (!fetch_file(url, path))
		return 0;
	entry->done = 1;
	item->bytes_read += entry->size;
	item->current++;
	return 1;
}

/* Fetches one file a call; the descriptor is kept in the download folder as its manifest. */
static void step_download(Item *item)
{
	char folder[2048], path[4096], url[4096];
	package_path(item, "_p", folder, sizeof folder);
	if (item->current == 0) {
		snprintf(path, sizeof path, "%s/package.manifest", folder);
		if (!write_file(path, item->desc.text)) {
			fail(item, ERR_DOWNLOAD, "Could not write %s", path);
			return;
		}
	}
	if (item->current < item->desc.count) {
		if (!fetch_next(item, folder, url, sizeof url)) {
			fail(item, ERR_DOWNLOAD, "Could not download %s", url);
			return;
		}
		log_line("%s: downloaded %s", item->name, item->desc.files[item->current - 1].path);
		if (on_status)
			on_status(item->name, user_handle, status_of(item));
	}
	if (item->current >= item->desc.count)
		move(item, ST_PRE_PROCESS);
}

static PatcherProcessParam process_param(const Item *item)
{
	PatcherProcessParam param;
	memset(&param, 0, sizeof param);
	package_path(item, "_p", param.DownloadPath, sizeof param.DownloadPath);
	copy_string(param.ProcessPath, sizeof param.ProcessPath, item->output);
	return param;
}

static void step_pre_process(Item *item)
{
	int wait = 0;
	item->copy = 1;
	item->del = 1;
	if (on_pre_process)
		on_pre_process(item->name, user_handle, &wait, &item->copy, &item->del, process_param(item));
	if (!wait)
		move(item, ST_PROCESS);
}

static int listed(const Descriptor *d, const char *path)
{
	int i;
	for (i = 0; i < d->count; i++)
		if (strcmp(d->files[i].path, path) == 0)
			return 1;
	return 0;
}

static void step_process(Item *item)
{
	char folder[2048], from[4096], to[4096], *old_text;
	Descriptor old;
	int i;
	if (item->copy) {
		package_path(item, "_p", folder, sizeof folder);
		for (i = 0; i < item->desc.count; i++) {
			snprintf(from, sizeof from, "%s/%s", folder, item->desc.files[i].path);
			snprintf(to, sizeof to, "%s/%s", item->output, item->desc.files[i].path);
			if (!copy_file(from, to)) {
				fail(item, ERR_COPY, "Could not copy to %s", to);
				return;
			}
		}
		log_line("%s: copied %d files", item->name, item->desc.count);
	}
	package_path(item, ".version", from, sizeof from);
	old_text = read_file(from);
	if (item->del && old_text && parse_descriptor(old_text, &old)) {
		for (i = 0; i < old.count; i++) {
			if (!listed(&item->desc, old.files[i].path)) {
				snprintf(to, sizeof to, "%s/%s", item->output, old.files[i].path);
				if (unlink(to) == 0)
					log_line("%s: deleted %s", item->name, old.files[i].path);
			}
		}
		free_descriptor(&old);
	} else {
		free(old_text);
	}
	move(item, ST_POST_PROCESS);
}

static void step_post_process(Item *item)
{
	int wait = 0;
	if (on_post_process)
		on_post_process(item->name, user_handle, &wait, process_param(item));
	if (!wait)
		move(item, ST_SAVE);
}

static void step_save(Item *item)
{
	char path[2048];
	package_path(item, ".version", path, sizeof path);
	if (!write_file(path, item->desc.text)) {
		fail(item, ERR_COPY, "Could not write %s", path);
		return;
	}
	move(item, ST_TASK_COMPLETE);
}

static void step_package(Item *item)
{
	Item *other;
	switch (item->state) {
	case ST_IDLE:
		if (!item->started) {
			item->started = 1;
			move(item, ST_PREPARE);
		}
		break;
	case ST_PREPARE: step_prepare(item); break;
	case ST_DOWNLOAD: step_download(item); break;
	case ST_PRE_PROCESS: step_pre_process(item); break;
	case ST_PROCESS: step_process(item); break;
	case ST_POST_PROCESS: step_post_process(item); break;
	case ST_SAVE: step_save(item); break;
	case ST_TASK_COMPLETE:
		for (other = items; other; other = other->next)
			if (other->kind == KIND_PACKAGE && !package_done(other))
				return;
		move(item, ST_ALL_TASKS_COMPLETE);
		break;
	case ST_ALL_TASKS_COMPLETE:
		move(item, ST_IDLE);
		break;
	}
}

/* Package lists: each line becomes a package; the list completes when they all have. */
static void step_list(Item *list)
{
	PatcherPackageListStatusParam param;
	Item *package;
	char *text, *line, *save = NULL;
	int state = list->state, failed = 0;
	if (!list->started) {
		list->started = 1;
		state = PL_INITIALIZING;
		text = fetch_text(list->url);
		if (!text) {
			raise_error(ERR_RETRIEVE_PACKAGE, "Could not retrieve the package list %s", list->url);
			state = PL_FAILURE;
		} else {
			for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
				char name[320], url[1024], output[1024];
				if (sscanf(line, "%319s %1023s %1023[^\n]", name, url, output) == 3
						&& (package = add(KIND_PACKAGE, name, url, output, &list->options)))
					copy_string(package->list, sizeof package->list, list->name);
			}
			free(text);
		}
	} else if (list->state == PL_INITIALIZING || list->state == PL_UPDATING) {
		state = PL_UPDATE_COMPLETE;
		for (package = items; package; package = package->next) {
			if (package->kind != KIND_PACKAGE || strcmp(package->list, list->name) != 0)
				continue;
			if (package->state == ST_FAILED)
				failed = 1;
			else if (!package_done(package))
				state = PL_UPDATING;
		}
		if (state == PL_UPDATE_COMPLETE && failed)
			state = PL_FAILURE;
	}
	if (state == list->state)
		return;
	list->state = state;
	if (on_package_list_status) {
		memset(&param, 0, sizeof param);
		copy_string(param.PackageListName, sizeof param.PackageListName, list->name);
		param.State = state;
		on_package_list_status(user_handle, param);
	}
}

/* Downloads: fetch the files that the meta file lists into the output path. */
static void download_status(Item *download)
{
	DownloadStatus status;
	Item *other;
	if (!on_download_status)
		return;
	memset(&status, 0, sizeof status);
	status.State = download->state;
	for (other = items; other; other = other->next)
		if (other->kind == KIND_DOWNLOAD && other->active)
			status.Active++;
	status.TotalBytes = download->desc.total;
	status.BytesLeft = download->desc.total - download->bytes_read;
	status.BytesRead = download->bytes_read;
	status.CheckCurrentPiece = download->current;
	status.TotalPieces = download->desc.count;
	on_download_status(download->name, user_handle, status);
}

static void step_download_item(Item *download)
{
	char url[4096], *text;
	switch (download->state) {
	case DL_INVALID:
		download->started = 1;
		download->state = DL_INITIALIZE;
		break;
	case DL_INITIALIZE:
		download->state = DL_PREPARE;
		break;
	case DL_PREPARE:
		text = fetch_text(download->url);
		free_descriptor(&download->desc);
		if (!text || !parse_descriptor(text, &download->desc)) {
			raise_error(text ? ERR_DATA_FORMAT : ERR_RETRIEVE_PACKAGE, "Could not read the meta file %s", download->url);
			free(text);
			download->state = DL_FAILED;
			break;
		}
		download->state = DL_DOWNLOAD;
		break;
	case DL_DOWNLOAD:
		if (download->current < download->desc.count
				&& !fetch_next(download, download->output, url, sizeof url)) {
			raise_error(ERR_DOWNLOAD, "Could not download %s", url);
			download->state = DL_FAILED;
			break;
		}
		if (download->current >= download->desc.count)
			download->state = DL_COMPLETE;
		break;
	default:
		return;
	}
	download_status(download);
}

/* Exports */

EXPORT int PatcherLib_Init(const char *app_compact_name, const char *app_friendly_name,
		const char *app_registry_path, const char *global_settings_url, PatcherOptions *patcher_options)
{
	(void)global_settings_url;
	enter();
	forget_all();
	if (patcher_options)
		options = *patcher_options;
	leave();
	(void)app_compact_name;
	(void)app_friendly_name;
	(void)app_registry_path;
	return 1;
}

EXPORT int PatcherLib_Remove(void)
{
	enter();
	forget_all();
	on_state_change = NULL;
	on_status = NULL;
	on_update_available = NULL;
	on_allow_restart = NULL;
	on_perform_restart = NULL;
	on_pre_process = NULL;
	on_post_process = NULL;
	on_log = NULL;
	on_error = NULL;
	on_package_list_status = NULL;
	on_maintenance = NULL;
	on_download_status = NULL;
	leave();
	return 1;
}

EXPORT void PatcherLib_ProcessEvents(void)
{
	Item *item, *next;
	enter();
	for (item = items; item; item = next) {
		next = item->next;
		if (item->kind == KIND_PACKAGE)
			step_package(item);
		else if (item->kind == KIND_LIST)
			step_list(item);
		else
			step_download_item(item);
	}
	leave();
}

static int add_export(int kind, const char *name, const char *url, const char *output,
		PatcherPackageOptions *package_options)
{
	int ok;
	enter();
	ok = add(kind, name, url, output, package_options) != NULL;
	leave();
	return ok;
}

static int remove_export(int kind, const char *name)
{
	int ok;
	enter();
	ok = forget(kind, name);
	leave();
	return ok;
}

static int get_options(int kind, const char *name, PatcherPackageOptions *out)
{
	Item *item;
	enter();
	item = find(kind, name);
	if (item && out)
		*out = item->options;
	leave();
	return item != NULL;
}

static int set_options(int kind, const char *name, PatcherPackageOptions *in)
{
	Item *item;
	enter();
	item = find(kind, name);
	if (item && in)
		item->options = *in;
	leave();
	return item != NULL;
}

EXPORT int PatcherLib_AddPackage(const char *name, const char *url, const char *output, PatcherPackageOptions *o)
{
	return add_export(KIND_PACKAGE, name, url, output, o);
}

EXPORT int PatcherLib_RemovePackage(const char *name)
{
	return remove_export(KIND_PACKAGE, name);
}

EXPORT int PatcherLib_AddPackageList(const char *name, const char *url, PatcherPackageOptions *o)
{
	return add_export(KIND_LIST, name, url, "", o);
}

EXPORT int PatcherLib_RemovePackageList(const char *name)
{
	return remove_export(KIND_LIST, name);
}

EXPORT int PatcherLib_AddDownload(const char *name, const char *meta_url, const char *output,
		const char *authorization_url, PatcherPackageOptions *o)
{
	(void)authorization_url;
	return add_export(KIND_DOWNLOAD, name, meta_url, output, o);
}

EXPORT int PatcherLib_RemoveDownload(const char *name)
{
	return remove_export(KIND_DOWNLOAD, name);
}

EXPORT int PatcherLib_GetDefaultPatcherOptions(PatcherOptions *out)
{
	memset(out, 0, sizeof *out);
	out->CacheSize = 8 * 1024 * 1024;
	return 1;
}

EXPORT int PatcherLib_GetPatcherOptions(PatcherOptions *out)
{
	enter();
	*out = options;
	leave();
	return 1;
}

EXPORT int PatcherLib_SetPatcherOptions(PatcherOptions *in)
{
	enter();
	options = *in;
	leave();
	return 1;
}

EXPORT int PatcherLib_GetDefaultPackageOptions(PatcherPackageOptions *out)
{
	memset(out, 0, sizeof *out);
	out->WebBaseActive = 1;
	return 1;
}

EXPORT int PatcherLib_GetPackageOptions(const char *name, PatcherPackageOptions *out)
{
	return get_options(KIND_PACKAGE, name, out);
}

EXPORT int PatcherLib_SetPackageOptions(const char *name, PatcherPackageOptions *in)
{
	return set_options(KIND_PACKAGE, name, in);
}

EXPORT int PatcherLib_GetPackageListOptions(const char *name, PatcherPackageOptions *out)
{
	return get_options(KIND_LIST, name, out);
}

EXPORT int PatcherLib_SetPackageListOptions(const char *name, PatcherPackageOptions *in)
{
	return set_options(KIND_LIST, name, in);
}

EXPORT int PatcherLib_GetDownloadOptions(const char *name, PatcherPackageOptions *out)
{
	return get_options(KIND_DOWNLOAD, name, out);
}

EXPORT int PatcherLib_SetDownloadOptions(const char *name, PatcherPackageOptions *in)
{
	return set_options(KIND_DOWNLOAD, name, in);
}

static int get_active(int kind, const char *name, int *active)
{
	Item *item;
	enter();
	item = find(kind, name);
	if (item)
		*active = item->active;
	leave();
	return item != NULL;
}

static int set_active(int kind, const char *name, int active)
{
	Item *item;
	enter();
	item = find(kind, name);
	if (item)
		item->active = active;
	leave();
	return item != NULL;
}

EXPORT int PatcherLib_GetActive(const char *name, int *active)
{
	return get_active(KIND_PACKAGE, name, active);
}

EXPORT int PatcherLib_SetActive(const char *name, int active)
{
	return set_active(KIND_PACKAGE, name, active);
}

EXPORT int PatcherLib_GetDownloadActive(const char *name, int *active)
{
	return get_active(KIND_DOWNLOAD, name, active);
}

EXPORT int PatcherLib_SetDownloadActive(const char *name, int active)
{
	return set_active(KIND_DOWNLOAD, name, active);
}

EXPORT int PatcherLib_GetPackageTotalFiles(const char *name, int *total)
{
	Item *item;
	enter();
	item = find(KIND_PACKAGE, name);
	if (item)
		*total = item->desc.count;
	leave();
	return item != NULL;
}

static void file_info(const FileEntry *entry, PatcherFileInfo *info)
{
	memset(info, 0, sizeof *info);
	copy_string(info->Name, sizeof info->Name, entry->path);
	info->Size = entry->size;
	info->BytesLeft = entry->done ? 0 : entry->size;
	info->Complete = entry->done;
}

EXPORT int PatcherLib_GetPackageFileInfoByIndex(const char *name, int index, PatcherFileInfo *info)
{
	Item *item;
	int ok = 0;
	enter();
	item = find(KIND_PACKAGE, name);
	if (item && index >= 0 && index < item->desc.count) {
		file_info(&item->desc.files[index], info);
		ok = 1;
	}
	leave();
	return ok;
}

EXPORT int PatcherLib_GetPackageFileInfoByName(const char *name, const char *file_name, PatcherFileInfo *info)
{
	Item *item;
	int i, ok = 0;
	enter();
	item = find(KIND_PACKAGE, name);
	for (i = 0; item && file_name && i < item->desc.count && !ok; i++) {
		if (strcmp(item->desc.files[i].path, file_name) == 0) {
			file_info(&item->desc.files[i], info);
			ok = 1;
		}
	}
	leave();
	return ok;
}

EXPORT int PatcherLib_GetUserHandle(int *handle)
{
	enter();
	*handle = user_handle;
	leave();
	return 1;
}

EXPORT int PatcherLib_SetUserHandle(int handle)
{
	enter();
	user_handle = handle;
	leave();
	return 1;
}

#define SETTER(name, type, field) \
	EXPORT int PatcherLib_Set##name##Callback(type callback) \
	{ \
		enter(); \
		field = callback; \
		leave(); \
		return 1; \
	}

SETTER(StateChange, StateChangeCb, on_state_change)
SETTER(Status, StatusCb, on_status)
SETTER(UpdateAvailable, UpdateAvailableCb, on_update_available)
SETTER(AllowRestart, AllowRestartCb, on_allow_restart)
SETTER(PerformRestart, PerformRestartCb, on_perform_restart)
SETTER(PreProcess, PreProcessCb, on_pre_process)
SETTER(PostProcess, PostProcessCb, on_post_process)
SETTER(Log, LogCb, on_log)
SETTER(Error, ErrorCb, on_error)

EXPORT void PatcherLib_SetPackageListStatusCallback(PackageListStatusCb callback)
{
	enter();
	on_package_list_status = callback;
	leave();
}

EXPORT void PatcherLib_SetMaintenanceCallback(MaintenanceCb callback)
{
	enter();
	on_maintenance = callback;
	leave();
}

EXPORT void PatcherLib_SetDownloadStatusCallback(DownloadStatusCb callback)
{
	enter();
	on_download_status = callback;
	leave();
}

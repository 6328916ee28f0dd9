/* Stand-in for the native platform plugin atrophy_steam (a sign-in/social service and a device layer), a plain
   stand-in written from the DllImport declarations of src/atrophy/. One local user (named after the machine's
   user) is signed in, online, with a valid save device. Save files are files "<name>.sav" in the save folder
   (<base folder>/<KernelConfig.saveDir>); leaderboards and achievements are kept beside them in
   leaderboards.txt and achievements.txt. Saves, loads, posts, fetches, sign-in, device and kernel events
   complete on a later NativeSocial_Update, through the callbacks the managed side registered. Gamepads are
   virtual: the host or a test drives them through the NativeStub_* exports at the end of this file. */
#include <errno.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <pwd.h>
#include <sys/stat.h>
#include <unistd.h>

typedef void (*PtrCb)(void *);
typedef void (*ErrCb)(void *, int);
typedef void (*IntCb)(int);
typedef void (*DevCb)(int, void *);
typedef void (*BtnCb)(void *, int, uint32_t);

enum { kErrUnknown = 1, kErrCorrupt = 2, kErrNotEnoughSpace = 4 }; /* atrophy.SaveFile.Error */
enum { kMaxPads = 4, kMaxButtons = 18, kSticks = 2, kMotors = 2 };

static PtrCb sUserLogIn, sUserLogOut, sDeviceDidSelect, sDeviceFailed, sDidLoad, sDidSave;
static ErrCb sFailedToLoad, sFailedToSave;
static PtrCb sDidPost, sDidNotPost, sFailedToPost, sDidRetrieve, sFailedToRetrieve;
static DevCb sPadConnect, sPadDisconnect, sPadUserChange;
static BtnCb sButtonDown, sButtonUp;
static IntCb sKernelEvent;

static void *Grow(void *p, int n, size_t size) { p = realloc(p, (n + 1) * size); if (!p) abort(); return p; }

/* ---- kernel: base and save folder, events ---- */
static char sBase[1024], sSaveDir[512], sProject[128], sPath[2048];
static int sEvents[64], sNumEvents;

static const char *Folder(void)
{
	if (!sBase[0]) {
		const char *xdg = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
		if (xdg && *xdg) snprintf(sBase, sizeof sBase, "%s", xdg);
		else snprintf(sBase, sizeof sBase, "%s/.local/share", home && *home ? home : ".");
	}
	snprintf(sPath, sizeof sPath, "%s/%s", sBase, sSaveDir);
	return sPath;
}

static const char *PathOf(const char *name, const char *ext)
{
	static char path[2600];
	snprintf(path, sizeof path, "%s/%s%s", Folder(), name, ext);
	return path;
}

static int MakeFolder(void)
{
	char path[2048];
	snprintf(path, sizeof path, "%s", Folder());
	for (char *p = path + 1; ; ++p)
		if (*p == '/' || !*p) {
			char c = *p; *p = 0;
			if (mkdir(path, 0755) != 0 && errno != EEXIST) return 0;
			if (!(*p = c)) return 1;
		}
}

void NativeKernel_Begin(const char *projectName, const char *saveDir)
{
	snprintf(sProject, sizeof sProject, "%s", projectName ? projectName : "");
	snprintf(sSaveDir, sizeof sSaveDir, "%s", saveDir ? saveDir : "");
	sNumEvents = 0;
}
void NativeKernel_End(void) { sSaveDir[0] = 0; sNumEvents = 0; }
void NativeKernel_SetOnEvent(IntCb cb) { sKernelEvent = cb; }

/* ---- the one local user ---- */
typedef struct { char name[32]; uint64_t id; int validDevice, selecting, loggedIn; } User;
static User sUser;

int NativeSocial_GetMaxUsers(void) { return 1; }
void NativeSocial_SetOnUserDidLogIn(PtrCb cb) { sUserLogIn = cb; }
void NativeSocial_SetOnUserWillLogOut(PtrCb cb) { sUserLogOut = cb; }
void NativeSocial_SetOnSaveDeviceDidSelect(PtrCb cb) { sDeviceDidSelect = cb; }
void NativeSocial_SetOnSaveDeviceFailedToSelect(PtrCb cb) { sDeviceFailed = cb; }
const char *NativeUser_GetName(User *u) { return u->name; }
int NativeUser_IsOnline(User *u) { return 1; }
int NativeUser_GetIndex(User *u) { return 0; }
int NativeUser_HasValidSaveDevice(User *u) { return u->validDevice; }
int NativeUser_SelectSaveDeviceAsync(User *u, int requiredSize) { return u->selecting = 1; }
void NativeUser_InvalidateSaveDevice(User *u) { u->validDevice = 0; }

/* ---- save files ---- */
typedef struct { char *name, *title, *desc; unsigned char *icon, *data; int iconSize, dataSize, op, due; } File;
enum { kOpSave = 1, kOpLoad = 2 };
static File **sFiles;
static int sNumFiles;

static File *AddFile(const char *name)
{
	File *f = calloc(1, sizeof *f);
	f->name = strdup(name);
	sFiles = Grow(sFiles, sNumFiles, sizeof *sFiles);
	return sFiles[sNumFiles++] = f;
}

static void FreeFile(File *f)
{
	free(f->name); free(f->title); free(f->desc); free(f->icon); free(f->data); free(f);
}

static int FileIndex(File *f)
{
	for (int i = 0; i < sNumFiles; ++i) if (sFiles[i] == f) return i;
	return -1;
}

static File *FindFile(const char *name)
{
	for (int i = 0; i < sNumFiles; ++i) if (!strcmp(sFiles[i]->name, name)) return sFiles[i];
	return NULL;
}

static int DeleteAt(int i)
{
	if (i < 0 || i >= sNumFiles) return 0;
	if (unlink(PathOf(sFiles[i]->name, ".sav")) != 0 && errno != ENOENT) return 0;
	FreeFile(sFiles[i]);
	memmove(sFiles + i, sFiles + i + 1, (--sNumFiles - i) * sizeof *sFiles);
	return 1;
}

int NativeUser_GetNumSaveFiles(User *u) { return sNumFiles; }
File *NativeUser_GetSaveFileAt(User *u, int i) { return i >= 0 && i < sNumFiles ? sFiles[i] : NULL; }
int NativeUser_DeleteSaveFileAt(User *u, int i) { return DeleteAt(i); }
int NativeUser_DeleteSaveFile(User *u, File *f) { return DeleteAt(FileIndex(f)); }
int NativeUser_HasSaveFileWithName(User *u, const char *name) { return FindFile(name) != NULL; }
File *NativeUser_GetSaveFileWithName(User *u, const char *name) { return FindFile(name); }
File *NativeUser_CreateSaveFileWithName(User *u, const char *name)
{
	File *f = FindFile(name);
	return f ? f : AddFile(name);
}

void NativeSocial_SetOnSaveFileDidLoad(PtrCb cb) { sDidLoad = cb; }
void NativeSocial_SetOnSaveFileFailedToLoad(ErrCb cb) { sFailedToLoad = cb; }
void NativeSocial_SetOnSaveFileDidSave(PtrCb cb) { sDidSave = cb; }
void NativeSocial_SetOnSaveFileFailedToSave(ErrCb cb) { sFailedToSave = cb; }

static void SetBytes(unsigned char **dst, int *dstSize, const void *src, int size)
{
	free(*dst);
	*dst = NULL;
	if (src && size >= 0) { *dst = malloc(size + 1); memcpy(*dst, src, size); }
	*dstSize = size;
}

static void SetString(char **dst, const char *src) { free(*dst); *dst = src ? strdup(src) : NULL; }

int NativeSaveFile_ExistsOnDevice(File *f) { return access(PathOf(f->name, ".sav"), F_OK) == 0; }
const char *NativeSaveFile_GetName(File *f) { return f->name; }
User *NativeSaveFile_GetOwner(File *f) { return &sUser; }
const char *NativeSaveFile_GetTitle(File *f) { return f->title; }
void NativeSaveFile_SetTitle(File *f, const char *s) { SetString(&f->title, s); }
const char *NativeSaveFile_GetDescription(File *f) { return f->desc; }
void NativeSaveFile_SetDescription(File *f, const char *s) { SetString(&f->desc, s); }
const void *NativeSaveFile_GetIcon(File *f, int *size) { *size = f->iconSize; return f->icon; }
void NativeSaveFile_SetIcon(File *f, const void *p, int size) { SetBytes(&f->icon, &f->iconSize, p, size); }
const void *NativeSaveFile_GetData(File *f, int *size) { *size = f->dataSize; return f->data; }
void NativeSaveFile_SetData(File *f, const void *p, int size) { SetBytes(&f->data, &f->dataSize, p, size); }
int NativeSaveFile_IsSaving(File *f) { return f->op == kOpSave; }
int NativeSaveFile_IsLoading(File *f) { return f->op == kOpLoad; }
int NativeSaveFile_SaveAsync(File *f) { return !f->op && sUser.validDevice ? (f->op = kOpSave) : 0; }
int NativeSaveFile_LoadAsync(File *f) { return !f->op && sUser.validDevice ? (f->op = kOpLoad) : 0; }

/* file format: title, description, icon, data; each an int32 length (-1: none) and its bytes */
static int WriteField(FILE *fp, const void *p, int size)
{
	int32_t n = p ? size : -1;
	return fwrite(&n, 4, 1, fp) == 1 && (n <= 0 || fwrite(p, n, 1, fp) == 1);
}

static int ReadField(FILE *fp, unsigned char **dst, int *size)
{
	int32_t n;
	free(*dst);
	*dst = NULL;
	*size = 0;
	if (fread(&n, 4, 1, fp) != 1 || n < -1 || n > (1 << 28)) return 0;
	if (n < 0) return 1;
	*dst = malloc(n + 1);
	(*dst)[n] = 0;
	*size = n;
	return n == 0 || fread(*dst, n, 1, fp) == 1;
}

static int SaveNow(File *f)
{
	FILE *fp;
	if (!MakeFolder() || !(fp = fopen(PathOf(f->name, ".sav"), "wb")))
		return errno == ENOSPC ? kErrNotEnoughSpace : kErrUnknown;
	int ok = WriteField(fp, f->title, f->title ? (int)strlen(f->title) : 0)
		&& WriteField(fp, f->desc, f->desc ? (int)strlen(f->desc) : 0)
		&& WriteField(fp, f->icon, f->iconSize) && WriteField(fp, f->data, f->dataSize);
	int err = errno;
	if (fclose(fp) != 0) ok = 0, err = errno;
	return ok ? 0 : err == ENOSPC ? kErrNotEnoughSpace : kErrUnknown;
}

static int LoadNow(File *f)
{
	FILE *fp = fopen(PathOf(f->name, ".sav"), "rb");
	if (!fp) return kErrUnknown;
	int n, ok = ReadField(fp, (unsigned char **)&f->title, &n) && ReadField(fp, (unsigned char **)&f->desc, &n)
		&& ReadField(fp, &f->icon, &f->iconSize) && ReadField(fp, &f->data, &f->dataSize) && fgetc(fp) == EOF;
	fclose(fp);
	return ok ? 0 : kErrCorrupt;
}

/* ---- leaderboards and achievements (registered by name before NativeSocial_Begin) ---- */
typedef struct { char *name; int index; } Named;
typedef struct { Named **at; int num; } List;
static List sBoards, sAchievements;

static void AddNamed(List *l, const char *name)
{
	Named *n = malloc(sizeof *n);
	n->name = strdup(name);
	n->index = l->num;
	l->at = Grow(l->at, l->num, sizeof *l->at);
	l->at[l->num++] = n;
}

static void ClearList(List *l)
{
	for (int i = 0; i < l->num; ++i) free(l->at[i]->name), free(l->at[i]);
	free(l->at);
	l->at = NULL;
	l->num = 0;
}

void NativeSocial_PreInit_AddLeaderboard(const char *key) { AddNamed(&sBoards, key); }
int NativeSocial_GetNumLeaderboards(void) { return sBoards.num; }
Named *NativeSocial_GetLeaderboardAt(int i) { return i >= 0 && i < sBoards.num ? sBoards.at[i] : NULL; }
const char *NativeLeaderboard_GetName(Named *b) { return b->name; }
int NativeLeaderboard_GetIndex(Named *b) { return b->index; }
void NativeSocial_PreInit_AddAchievement(const char *key) { AddNamed(&sAchievements, key); }
int NativeSocial_GetNumAchievements(void) { return sAchievements.num; }
Named *NativeSocial_GetAchievementAt(int i) { return i >= 0 && i < sAchievements.num ? sAchievements.at[i] : NULL; }
const char *NativeAchievement_GetName(Named *a) { return a->name; }

int NativeUser_HasUnlockedAchievement(User *u, Named *a)
{
	char line[256];
	FILE *fp = fopen(PathOf("achievements", ".txt"), "r");
	int found = 0;
	while (fp && !found && fgets(line, sizeof line, fp))
		line[strcspn(line, "\n")] = 0, found = !strcmp(line, a->name);
	if (fp) fclose(fp);
	return found;
}

void NativeUser_UnlockAchievement(User *u, Named *a)
{
	FILE *fp;
	if (!NativeUser_HasUnlockedAchievement(u, a) && MakeFolder() && (fp = fopen(PathOf("achievements", ".txt"), "a")))
		fprintf(fp, "%s\n", a->name), fclose(fp);
}

/* Leaderboard.Entry as marshalled: char userName[32]; uint64 userID; int rank; int score */
typedef struct { char userName[32]; uint64_t userID; int32_t rank, score; } Entry;
typedef struct { char board[64], name[32]; uint64_t id; int64_t score; } Record;
typedef struct Link { Named *board; int get, due, filter, offset, num, numEntries; int64_t score; Entry *entries; struct Link *next; } Link;
static Link *sLinks;

/* every record of leaderboards.txt ("board <tab> user id <tab> score <tab> user name" a line) */
static Record *ReadRecords(int *num)
{
	Record *r = NULL, rec;
	char line[256];
	FILE *fp = fopen(PathOf("leaderboards", ".txt"), "r");
	*num = 0;
	while (fp && fgets(line, sizeof line, fp)) {
		unsigned long long id;
		long long score;
		memset(&rec, 0, sizeof rec);
		if (sscanf(line, "%63[^\t]\t%llu\t%lld\t%31[^\n]", rec.board, &id, &score, rec.name) < 3) continue;
		rec.id = id, rec.score = score;
		r = Grow(r, *num, sizeof *r);
		r[(*num)++] = rec;
	}
	if (fp) fclose(fp);
	return r;
}

static int ByScore(const void *a, const void *b)
{
	int64_t x = ((const Record *)a)->score, y = ((const Record *)b)->score;
	return x < y ? 1 : x > y ? -1 : 0;
}

static Link *AddLink(Named *board, int get)
{
	Link *l = calloc(1, sizeof *l), **p = &sLinks;
	l->board = board;
	l->get = get;
	while (*p) p = &(*p)->next;
	return *p = l;
}

static int RemoveLink(Link *l)
{
	for (Link **p = &sLinks; *p; p = &(*p)->next)
		if (*p == l) { *p = l->next; return 1; }
	return 0;
}

Link *NativeLeaderboard_PostScoreAsync(Named *board, User *u, int64_t score)
{
	Link *l = AddLink(board, 0);
	l->score = score;
	return l;
}

Link *NativeLeaderboard_RetrieveScoresAsync(Named *board, int filter, User *u, int offset, int num)
{
	Link *l = AddLink(board, 1);
	l->filter = filter, l->offset = offset, l->num = num;
	return l;
}

void NativeUplink_Abort(Link *l) { if (RemoveLink(l)) free(l); }
void NativeDownlink_Abort(Link *l) { if (RemoveLink(l)) free(l); }
int NativeDownlink_GetNumScores(Link *l) { return l->numEntries; }
void NativeDownlink_GetScoreAt(Link *l, int i, Entry *dst) { if (i >= 0 && i < l->numEntries) *dst = l->entries[i]; }
void NativeSocial_SetOnLeaderboardDidPostScore(PtrCb cb) { sDidPost = cb; }
void NativeSocial_SetOnLeaderboardDidNotPostScore(PtrCb cb) { sDidNotPost = cb; }
void NativeSocial_SetOnLeaderboardFailedToPostScore(PtrCb cb) { sFailedToPost = cb; }
void NativeSocial_SetOnLeaderboardDidRetrieveScores(PtrCb cb) { sDidRetrieve = cb; }
void NativeSocial_SetOnLeaderboardFailedToRetrieveScores(PtrCb cb) { sFailedToRetrieve = cb; }

/* keeps the user's best score: 1 posted, 0 not better, -1 failed to write */
static int PostNow(Link *l)
{
	int num, i, result = 1;
	Record *r = ReadRecords(&num);
	for (i = 0; i < num && (strcmp(r[i].board, l->board->name) || r[i].id != sUser.id); ++i) {}
	if (i < num && r[i].score >= l->score) result = 0;
	else {
		FILE *fp;
		if (i == num) r = Grow(r, num++, sizeof *r), snprintf(r[i].board, sizeof r[i].board, "%s", l->board->name);
		r[i].id = sUser.id, r[i].score = l->score;
		snprintf(r[i].name, sizeof r[i].name, "%s", sUser.name);
		if (!MakeFolder() || !(fp = fopen(PathOf("leaderboards", ".txt"), "w"))) result = -1;
		else {
			for (int j = 0; j < num; ++j)
				fprintf(fp, "%s\t%llu\t%lld\t%s\n", r[j].board, (unsigned long long)r[j].id, (long long)r[j].score, r[j].name);
			if (fclose(fp) != 0) result = -1;
		}
	}
	free(r);
	return result;
}

/* ranked best first; filter 0 (None) from offset, 1 (Friends) the user's own entry (the user has no friends
   here), 2 (Nearby) from the user's place plus offset */
static void GetNow(Link *l)
{
	int num, n = 0, start = l->offset, mine = -1;
	Record *r = ReadRecords(&num);
	for (int i = 0; i < num; ++i) if (!strcmp(r[i].board, l->board->name)) r[n++] = r[i];
	qsort(r, n, sizeof *r, ByScore);
	for (int i = 0; i < n; ++i) if (r[i].id == sUser.id) mine = i;
	if (l->filter == 1) start = mine, l->num = mine < 0 ? 0 : 1;
	else if (l->filter == 2) start = mine < 0 ? n : mine + l->offset;
	if (start < 0) start = 0;
	l->entries = calloc(l->num > 0 ? l->num : 1, sizeof *l->entries);
	for (int i = start; i < n && l->numEntries < l->num; ++i) {
		Entry *e = &l->entries[l->numEntries++];
		snprintf(e->userName, sizeof e->userName, "%s", r[i].name);
		e->userID = r[i].id, e->rank = i + 1, e->score = (int32_t)r[i].score;
	}
	free(r);
}

/* ---- virtual gamepads ---- */
typedef struct {
	int type, connected, announced, userChanged, numButtons;
	unsigned char value[kMaxButtons], threshold[kMaxButtons], down[kMaxButtons];
	uint32_t alias[kMaxButtons];
	float stick[kSticks][2], deadzone[kSticks], motor[kMotors], emuCos[kSticks];
	int emu[kSticks][4], emuOn[kSticks];
} Pad;
static Pad sPads[kMaxPads];

#define PAD_INDEX(p) ((int)((p) - sPads))
static int InRange(int i, int n) { return i >= 0 && i < n; }

int NativeInput_GetMaxGamepads(void) { return kMaxPads; }
int NativeInput_GetNumConnectedGamepads(void)
{
	int n = 0;
	for (int i = 0; i < kMaxPads; ++i) n += sPads[i].connected;
	return n;
}
/* a new connect callback (Gamepad.Begin) hears of every pad already connected on the next update */
void NativeInput_SetOnGamepadDidConnect(DevCb cb) { sPadConnect = cb; for (int i = 0; i < kMaxPads; ++i) sPads[i].announced = 0; }
void NativeInput_SetOnGamepadWillDisconnect(DevCb cb) { sPadDisconnect = cb; }
void NativeInput_SetOnGamepadDidChangeUser(DevCb cb) { sPadUserChange = cb; }
void NativeInput_SetOnGamepadButtonDown(BtnCb cb) { sButtonDown = cb; }
void NativeInput_SetOnGamepadButtonUp(BtnCb cb) { sButtonUp = cb; }
int NativeGamepad_GetType(Pad *p) { return p->type; }
int NativeGamepad_GetIndex(Pad *p) { return PAD_INDEX(p); }
int NativeGamepad_GetNumJoysticks(Pad *p) { return kSticks; }
int NativeGamepad_GetNumButtons(Pad *p) { return p->numButtons; }
int NativeGamepad_GetNumMotors(Pad *p) { return kMotors; }
unsigned char NativeGamepad_GetButtonAt(Pad *p, int i) { return InRange(i, p->numButtons) ? p->value[i] : 0; }
uint32_t NativeGamepad_GetButtonAliasAt(Pad *p, int i) { return InRange(i, p->numButtons) ? p->alias[i] : 0; }
void NativeGamepad_SetButtonAlias(Pad *p, int i, uint32_t alias) { if (InRange(i, p->numButtons)) p->alias[i] = alias; }
void NativeGamepad_SetButtonThreshold(Pad *p, int i, unsigned char t) { if (InRange(i, p->numButtons)) p->threshold[i] = t; }
void NativeGamepad_SetMotorAt(Pad *p, int i, float intensity) { if (InRange(i, kMotors)) p->motor[i] = intensity; }
void NativeGamepad_SetJoystickDeadzone(Pad *p, int i, float dz) { if (InRange(i, kSticks)) p->deadzone[i] = dz; }

typedef struct { float x, y; } Vector2;

/* radial deadzone: inside it the stick reads zero, outside it rescales to reach 1 at the rim */
Vector2 NativeGamepad_GetJoystickAt(Pad *p, int i)
{
	Vector2 v = { 0, 0 };
	if (!InRange(i, kSticks)) return v;
	float x = p->stick[i][0], y = p->stick[i][1], m = sqrtf(x * x + y * y), dz = p->deadzone[i];
	if (m <= dz || m == 0) return v;
	float s = dz > 0 && dz < 1 ? (fminf(m, 1) - dz) / (1 - dz) / m : 1;
	v.x = x * s, v.y = y * s;
	return v;
}

/* stick to buttons: a button of up/down/left/right is down while the stick is pushed past half way within
   halfAngleThreshold degrees (45 when negative) of its direction */
void NativeGamepad_SetJoystickButtonEmulation(Pad *p, int j, int up, int down, int left, int right)
{
	if (InRange(j, kSticks)) p->emu[j][0] = up, p->emu[j][1] = down, p->emu[j][2] = left, p->emu[j][3] = right;
}
void NativeGamepad_EnableJoystickButtonEmulation(Pad *p, int j, int enabled, float halfAngle)
{
	if (InRange(j, kSticks)) p->emuOn[j] = enabled, p->emuCos[j] = cosf((halfAngle < 0 ? 45 : halfAngle) * (float)M_PI / 180);
}

static int Pressed(Pad *p, int b)
{
	static const float dir[4][2] = { { 0, 1 }, { 0, -1 }, { -1, 0 }, { 1, 0 } };
	if (p->value[b] > p->threshold[b]) return 1;
	for (int j = 0; j < kSticks; ++j)
		for (int d = 0; d < 4; ++d)
			if (p->emuOn[j] && p->emu[j][d] == b) {
				Vector2 v = NativeGamepad_GetJoystickAt(p, j);
				float m = sqrtf(v.x * v.x + v.y * v.y);
				if (m > 0.5f && (v.x * dir[d][0] + v.y * dir[d][1]) >= m * p->emuCos[j]) return 1;
			}
	return 0;
}

static void UpdatePads(void)
{
	for (int i = 0; i < kMaxPads; ++i) {
		Pad *p = &sPads[i];
		if (p->announced && !p->connected) { p->announced = 0; if (sPadDisconnect) sPadDisconnect(i, p); }
		if (!p->announced && p->connected && sPadConnect) { p->announced = 1; sPadConnect(i, p); }
		if (p->announced && p->userChanged) { p->userChanged = 0; if (sPadUserChange) sPadUserChange(i, p); }
		for (int b = 0; p->announced && b < p->numButtons; ++b) {
			int down = Pressed(p, b);
			if (down == p->down[b]) continue;
			p->down[b] = (unsigned char)down;
			BtnCb cb = down ? sButtonDown : sButtonUp;
			if (cb) cb(p, b, p->alias[b]);
		}
	}
}

/* ---- the service ---- */
void NativeSocial_Begin(void)
{
	struct passwd *pw = getpwuid(getuid());
	const char *name = pw && *pw->pw_name ? pw->pw_name : getenv("USER");
	snprintf(sUser.name, sizeof sUser.name, "%s", name && *name ? name : "player");
	sUser.id = 76561197960265728ull + getuid();
	sUser.validDevice = 1, sUser.selecting = 0, sUser.loggedIn = 0;
	DIR *dir = opendir(Folder());
	for (struct dirent *e; dir && (e = readdir(dir));) {
		size_t n = strlen(e->d_name);
		if (n > 4 && !strcmp(e->d_name + n - 4, ".sav")) {
			e->d_name[n - 4] = 0;
			if (!FindFile(e->d_name)) AddFile(e->d_name);
		}
	}
	if (dir) closedir(dir);
}

void NativeSocial_End(void)
{
	while (sNumFiles) FreeFile(sFiles[--sNumFiles]);
	for (Link *l; (l = sLinks);) sLinks = l->next, free(l);
	ClearList(&sBoards);
	ClearList(&sAchievements);
	sUser.loggedIn = 0;
	sUser.name[0] = 0;
}

void NativeSocial_Update(void)
{
	if (!sUser.loggedIn && sUser.name[0] && sUserLogIn) { sUser.loggedIn = 1; sUserLogIn(&sUser); }
	if (sUser.selecting) { sUser.selecting = 0; sUser.validDevice = 1; if (sDeviceDidSelect) sDeviceDidSelect(&sUser); }

	/* what was pending when this update began completes now; what the callbacks start waits for the next */
	for (int i = 0; i < sNumFiles; ++i) sFiles[i]->due = sFiles[i]->op != 0;
	for (Link *l = sLinks; l; l = l->next) l->due = 1;
	for (int i = 0; i < sNumFiles; ++i) {
		File *f = sFiles[i];
		if (!f->due) continue;
		int op = f->op, err = op == kOpSave ? SaveNow(f) : LoadNow(f);
		f->due = f->op = 0;
		if (op == kOpSave && err) { if (sFailedToSave) sFailedToSave(f, err); }
		else if (op == kOpSave) { if (sDidSave) sDidSave(f); }
		else if (err) { if (sFailedToLoad) sFailedToLoad(f, err); }
		else if (sDidLoad) sDidLoad(f);
		i = -1; /* a callback may have deleted files: look again from the start */
	}
	for (Link *l = sLinks; l; l = sLinks) {
		while (l && !l->due) l = l->next;
		if (!l) break;
		RemoveLink(l);
		if (l->get) { GetNow(l); if (sDidRetrieve) sDidRetrieve(l); }
		else {
			int r = PostNow(l);
			PtrCb cb = r > 0 ? sDidPost : r == 0 ? sDidNotPost : sFailedToPost;
			if (cb) cb(l);
		}
		free(l->entries);
		free(l);
	}

	int events[64], n = sNumEvents;
	memcpy(events, sEvents, n * sizeof *events);
	sNumEvents = 0;
	for (int i = 0; i < n; ++i) if (sKernelEvent) sKernelEvent(events[i]);
	UpdatePads();
}

/* the process is about to quit: what is pending completes now */
void NativeKernel_Shutdown(void) { NativeSocial_Update(); }

/* ---- extra exports of the stand-in, for the host (player) and tests ---- */
void NativeStub_SetBaseFolder(const char *path) { snprintf(sBase, sizeof sBase, "%s", path ? path : ""); }
void NativeStub_PostKernelEvent(int event) { if (sNumEvents < 64) sEvents[sNumEvents++] = event; }

int NativeStub_ConnectGamepad(int type)
{
	for (int i = 0; i < kMaxPads; ++i)
		if (!sPads[i].connected && !sPads[i].announced) {
			Pad *p = &sPads[i];
			memset(p, 0, sizeof *p);
			p->type = type;
			p->connected = 1;
			p->numButtons = type == 7 ? 18 : 17; /* Dualshock4 has 18 buttons, the others 17 */
			memset(p->threshold, 30, sizeof p->threshold);
			return i;
		}
	return -1;
}

void NativeStub_DisconnectGamepad(int index) { if (InRange(index, kMaxPads)) sPads[index].connected = 0; }
void NativeStub_ChangeGamepadUser(int index) { if (InRange(index, kMaxPads)) sPads[index].userChanged = 1; }
void NativeStub_SetGamepadButton(int index, int button, int value)
{
	if (InRange(index, kMaxPads) && InRange(button, kMaxButtons)) sPads[index].value[button] = (unsigned char)(value < 0 ? 0 : value > 255 ? 255 : value);
}
void NativeStub_SetGamepadJoystick(int index, int stick, float x, float y)
{
	if (InRange(index, kMaxPads) && InRange(stick, kSticks)) sPads[index].stick[stick][0] = x, sPads[index].stick[stick][1] = y;
}
float NativeStub_GetGamepadMotor(int index, int motor)
{
	return InRange(index, kMaxPads) && InRange(motor, kMotors) ? sPads[index].motor[motor] : 0;
}

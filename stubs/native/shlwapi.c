/* Stand-in for the Windows shlwapi.dll that Mono lacks: PathCompactPathEx, as CagMRUFileModel calls it. */
#include <string.h>

/* Back a cut off the middle of a UTF-8 sequence. */
static size_t cut(const char *s, size_t n)
{
	while (n > 0 && (s[n] & 0xC0) == 0x80)
		n--;
	return n;
}

/* Fits path into cchMax - 1 chars: keeps the start and the file name and puts "..." for the folders
   between ("C:\a\b\c\file.txt" -> "C:\a...\file.txt"), else "...file.txt"; a file name too long
   for that is cut and ends with "...". */
int PathCompactPathEx(char *out, const char *path, unsigned int cchMax, unsigned int reserved)
{
	size_t len, max, keep, tail;
	const char *name, *p;

	if (out == 0 || path == 0)
		return 0;
	out[0] = '\0';
	if (cchMax < 2)
		return 1;
	len = strlen(path);
	max = cchMax - 1;
	if (len <= max) {
		memcpy(out, path, len + 1);
		return 1;
	}
	name = 0;
	for (p = path; *p; p++)
		if (*p == '\\' || *p == '/')
			name = p;
	tail = name ? strlen(name) : 0;
	if (name && tail + 3 <= max) {
		keep = cut(path, max - 3 - tail);
		memcpy(out, path, keep);
		memcpy(out + keep, "...", 3);
		memcpy(out + keep + 3, name, tail + 1);
		return 1;
	}
	name = name ? name + 1 : path;
	tail = strlen(name);
	if (tail + 3 <= max) {
		memcpy(out, "...", 3);
		memcpy(out + 3, name, tail + 1);
		return 1;
	}
	if (max <= 3) {
		memset(out, '.', max);
		out[max] = '\0';
		return 1;
	}
	keep = cut(name, max - 3);
	memcpy(out, name, keep);
	strcpy(out + keep, "...");
	return 1;
}

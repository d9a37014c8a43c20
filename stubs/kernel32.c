/* Stand-in for the one Kernel32 call of this project (MTEnvironment.FileRoutines): CopyFileEx,
 * on a host without Windows. It copies in chunks, calls the progress routine with the totals after
 * each chunk, stops when the routine answers Cancel or Stop or when *pbCancel is set, honours
 * COPY_FILE_FAIL_IF_EXISTS, and returns FALSE with errno set on failure. Mono maps the Logic
 * assembly's "Kernel32.dll" to this library (Logic.dll.config). */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <sys/stat.h>
#include <unistd.h>

#define COPY_FILE_FAIL_IF_EXISTS 0x1
#define PROGRESS_CANCEL 1
#define PROGRESS_STOP 2

typedef int (*CopyProgressRoutine)(int64_t totalFileSize, int64_t totalBytesTransferred,
    int64_t streamSize, int64_t streamBytesTransferred, int streamNumber, int callbackReason,
    void *sourceFile, void *destinationFile, void *data);

int CopyFileEx(const char *existingFileName, const char *newFileName, CopyProgressRoutine progress,
    void *data, int *pbCancel, int copyFlags)
{
    struct stat st;
    char buffer[65536];
    int64_t done = 0;
    size_t count;
    int stopped = 0, failed = 0;
    FILE *in, *out;

    if (stat(existingFileName, &st) != 0 || (in = fopen(existingFileName, "rb")) == NULL)
        return 0;
    if ((copyFlags & COPY_FILE_FAIL_IF_EXISTS) && access(newFileName, F_OK) == 0) {
        fclose(in);
        errno = EEXIST;
        return 0;
    }
    if ((out = fopen(newFileName, "wb")) == NULL) {
        int saved = errno;
        fclose(in);
        errno = saved;
        return 0;
    }
    while (!stopped && (count = fread(buffer, 1, sizeof buffer, in)) > 0) {
        if (fwrite(buffer, 1, count, out) != count) {
            failed = errno;
            break;
        }
        done += count;
        if (progress != NULL) {
            int answer = progress(st.st_size, done, st.st_size, done, 1, 0, NULL, NULL, data);
            stopped = answer == PROGRESS_CANCEL || answer == PROGRESS_STOP;
        }
        stopped = stopped || (pbCancel != NULL && *pbCancel);
    }
    if (!failed && ferror(in))
        failed = EIO;
    if (fclose(out) != 0 && !failed)
        failed = errno;
    fclose(in);
    if (stopped || failed) {
        unlink(newFileName);
        errno = failed ? failed : ECANCELED;
        return 0;
    }
    return 1;
}

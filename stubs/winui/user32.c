/*
 * Stand-in for the one Win32 call of user32.dll that the view model makes, MessageBoxW, so that
 * ShowMessage / ConfirmOperation run on Linux. No box is shown: a box with only an OK button answers
 * IDOK (1); any other box answers with the button set by SetMessageBoxAnswer, or else by the
 * environment variable RENRENOR_MESSAGEBOX_ANSWER, or else IDNO (7) - the user declines.
 * The test project builds it (gcc) beside its assembly as libuser32.so.
 */
#include <stdint.h>
#include <stdlib.h>

static int answer;

void SetMessageBoxAnswer(int button) { answer = button; }

int MessageBoxW(void *owner, const uint16_t *text, const uint16_t *caption, unsigned int type)
{
    if ((type & 0x0F) == 0) return 1;
    if (answer) return answer;
    const char *set = getenv("RENRENOR_MESSAGEBOX_ANSWER");
    return set ? atoi(set) : 7;
}

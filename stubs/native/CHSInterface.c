/* Stand-in for the insurance center's SDK CHSInterface.dll (a plain stand-in, not the SDK):
 * only Init and DownloadFile, the entries InvokeHelper's jobs call. Init keeps the center URL;
 * DownloadFile POSTs inputData to it and copies the reply into outputData. */
#include "http_post.h"

static char center_url[2048];

int Init(const char *fixmedins_code, const char *infosyscode, const char *infosyssign,
         const char *url, char *pErrMsg)
{
    if (!url || !*url) {
        strcpy(pErrMsg, "Init: the center URL is empty");
        return -1;
    }
    snprintf(center_url, sizeof center_url, "%s", url);
    pErrMsg[0] = 0;
    return 0;
}

int DownloadFile(const char *fixmedins_code, const char *infosyscode, const char *infosyssign,
                 const char *inputData, char *outputData, char *pErrMsg)
{
    outputData[0] = 0;
    if (!center_url[0]) {
        strcpy(pErrMsg, "DownloadFile: Init has not been called");
        return -1;
    }
    return http_post(center_url, inputData, outputData, 40960, pErrMsg, 4096);
}

/* Stand-in for the e-credential reader's driver NationECCode.dll (the device and its driver
 * are not rebuilt): NationEcTrans POSTs InData to strUrl and copies the reply into OutData. */
#include "http_post.h"

static char result[4096];

const char *NationEcTrans(const char *strUrl, const char *InData, char *OutData)
{
    char err[1024] = "";
    OutData[0] = 0;
    if (http_post(strUrl, InData, OutData, 2048, err, sizeof err) != 0)
        snprintf(OutData, 2048, "{\"code\":\"-1\",\"message\":\"%s\"}", err);
    snprintf(result, sizeof result, "%s", err[0] ? err : "0");
    return result;
}

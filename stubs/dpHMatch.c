/*
 * Stand-in for dpHMatch.dll, the native fingerprint matching engine, which these machines
 * don't have. It is not a fingerprint matcher: it compares the template and the feature set
 * byte by byte. Only the functions that Verification.cs calls are here.
 *
 * The DllImports use PreserveSig = false, so each function returns an HRESULT and hands a
 * managed return value back through its last pointer argument.
 */
#include <stdlib.h>

#define S_OK 0
#define E_OUTOFMEMORY ((int)0x8007000E)
#define E_INVALIDARG ((int)0x80070057)

typedef struct
{
    double securityLevel; /* 100 times the FAR as a probability */
} McContext;

int MC_init(void)
{
    return S_OK;
}

int MC_createContext(void **context)
{
    McContext *mc = malloc(sizeof(McContext));
    if (mc == NULL)
        return E_OUTOFMEMORY;
    mc->securityLevel = 0.01;
    *context = mc;
    return S_OK;
}

int MC_closeContext(void *context)
{
    free(context);
    return S_OK;
}

int MC_getSecurityLevel(void *context, double *level)
{
    *level = ((McContext *)context)->securityLevel;
    return S_OK;
}

int MC_setSecurityLevel(void *context, double level)
{
    ((McContext *)context)->securityLevel = level;
    return S_OK;
}

/* The achieved FAR is the share of positions where the two differ, over the longer length;
 * each byte of the longer one past the shorter one's end counts as different. */
int MC_verifyFeaturesEx(void *context, int templateSize, const unsigned char *templatePt,
                        int featureSetSize, const unsigned char *featureSet, int reserved0,
                        void *reserved1, void *reserved2, void *reserved3,
                        double *achievedFar, int *verified)
{
    int shorter = templateSize < featureSetSize ? templateSize : featureSetSize;
    int longer = templateSize < featureSetSize ? featureSetSize : templateSize;
    int differ = longer - shorter;
    int i;

    if (templateSize <= 0 || featureSetSize <= 0)
        return E_INVALIDARG;
    for (i = 0; i < shorter; i++)
        if (templatePt[i] != featureSet[i])
            differ++;
    *achievedFar = (double)differ / longer;
    *verified = *achievedFar <= ((McContext *)context)->securityLevel / 100;
    return S_OK;
}

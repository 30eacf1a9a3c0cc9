/* Stand-in for the partner's native cashier LYSDK2.dll (a payment SDK that no registry serves).
   It shows no cashier and takes no payment: each entry point reports the order as not paid
   through the callback (code -1 with the request's mchNo) and writes "NOTPAY" to the out buffer. */
#include <string.h>

typedef void (*LYSDK_PAYSTATUS_CALLBACK)(int nRetCode, const char *orderNum);

#define LYSDK_NOT_PAID (-1)

static int report_not_paid(const char *in_param, char *outbuffer, int bufLen, LYSDK_PAYSTATUS_CALLBACK callback)
{
    char order[128] = "";
    const char *key = in_param ? strstr(in_param, "\"mchNo\":\"") : NULL;
    if (key) {
        const char *start = key + strlen("\"mchNo\":\"");
        const char *end = strchr(start, '"');
        size_t length = end ? (size_t)(end - start) : 0;
        if (length >= sizeof(order)) length = sizeof(order) - 1;
        memcpy(order, start, length);
        order[length] = '\0';
    }
    if (outbuffer && bufLen > 0) {
        strncpy(outbuffer, "NOTPAY", (size_t)bufLen - 1);
        outbuffer[bufLen - 1] = '\0';
    }
    if (callback) callback(LYSDK_NOT_PAID, order);
    return LYSDK_NOT_PAID;
}

int LYSDK_PayByToken(void *hwndParent, char *prikey, const char *in_param, char *token, char *outbuffer, int bufLen, LYSDK_PAYSTATUS_CALLBACK callback)
{
    return report_not_paid(in_param, outbuffer, bufLen, callback);
}

int LYSDK_Pay(void *hwndParent, char *prikey, char *in_param, char *outbuffer, int bufLen, LYSDK_PAYSTATUS_CALLBACK callback)
{
    return report_not_paid(in_param, outbuffer, bufLen, callback);
}

int LYSDK_PayByDeviceID(void *hwndParent, char *prikey, char *in_param, char *outbuffer, int bufLen, LYSDK_PAYSTATUS_CALLBACK callback)
{
    return report_not_paid(in_param, outbuffer, bufLen, callback);
}

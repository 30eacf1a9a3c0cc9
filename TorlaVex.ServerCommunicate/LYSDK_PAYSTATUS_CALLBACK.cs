/*
 * Payment-status callback signature: a result code and an order number, both marked [Out] for
 * marshalling.
 */
using System.Runtime.InteropServices;

namespace TorlaVex.ServerCommunicate
{
    public delegate void LYSDK_PAYSTATUS_CALLBACK([Out]int nRetCode, [Out]string orderNum);
}

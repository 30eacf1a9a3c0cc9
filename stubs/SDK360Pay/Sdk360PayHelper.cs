// Stand-in for the 360 payment SDK (not served by any registry here): only the members the code calls.
// It shows no cashier and takes no payment: PayStatusChanged is raised only by a caller's own call to
// ReportPayStatus (a test's).
using System;

namespace SDK360Pay
{
    public class OrderRequest
    {
        public string OrderId { get; set; }

        /// <summary> 金额（分） </summary>
        public long Amount { get; set; }
    }

    public class OrderContext
    {
        public OrderRequest OrderRequest { get; set; }
    }

    public class PayStatusChangedEventArgs : EventArgs
    {
        public OrderContext OrderContext { get; set; }

        public bool IsPaid { get; set; }
    }

    public static class Sdk360PayHelper
    {
        public static event EventHandler<PayStatusChangedEventArgs> PayStatusChanged;

        /// <summary> Raises PayStatusChanged for an order. </summary>
        public static void ReportPayStatus(string orderId, long amount, bool isPaid)
        {
            PayStatusChanged?.Invoke(null, new PayStatusChangedEventArgs
            {
                OrderContext = new OrderContext { OrderRequest = new OrderRequest { OrderId = orderId, Amount = amount } },
                IsPaid = isPaid,
            });
        }
    }
}

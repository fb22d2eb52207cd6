/*
 * Builds an ARPaymentEntry through CreateInstance so the customization's extensions are joined to
 * it. It then inserts a payment of 100 and two invoices, raises RowSelected on the payment and
 * presses loadInvoices. Last, it prints each application line, the payment's unapplied balance and
 * the row error recorded on the payment.
 */
using System;
using PX.Data;
using PX.Objects.AR;

namespace Example
{
	public static class Program
	{
		// A payment of 100 with two open invoices, loaded as on the screen
		public static void Main()
		{
			ARPaymentEntry graph = PXGraph.CreateInstance<ARPaymentEntry>();
			ARPayment payment = graph.Document.Insert(new ARPayment { CuryOrigDocAmt = 100m, CuryUnappliedBal = 100m });
			graph.Invoices.Insert(new ARInvoice { RefNbr = "1", CuryDocBal = 60m, CuryDiscBal = 2m });
			graph.Invoices.Insert(new ARInvoice { RefNbr = "2", CuryDocBal = 70m });
			graph.Document.Cache.RaiseRowSelected(payment);
			graph.GetExtension<ARPaymentEntry_Extension>().loadInvoices.Press();
			foreach (ARAdjust adj in graph.Adjustments.Select())
			{
				Console.WriteLine($"{adj.AdjdRefNbr}: applied {adj.CuryAdjgAmt}, balance {adj.CuryDocBal}, Selected {adj.GetExtension<ARAdjustExt>().UsrSelected}");
			}
			Console.WriteLine($"Unapplied {payment.CuryUnappliedBal}. {graph.Document.Cache.Errors[payment]?.Message}");
		}
	}
}

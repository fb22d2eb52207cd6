// Stand-in for Acumatica's PX.Objects: the AR records and the graph that the customization extends.
using System;
using System.Linq;
using PX.Data;

namespace PX.Objects.CS
{
	public class ARMigrationModeDependentActionRestrictionAttribute : Attribute
	{
		/// <summary>
		/// The arguments are ignored, so this stub restricts no action, unlike Acumatica's
		/// attribute.
		/// </summary>
		public ARMigrationModeDependentActionRestrictionAttribute(bool inMigrationMode, bool forRegularDocuments, bool forMigratedDocuments) { }
	}
}

namespace PX.Objects.AR
{
	public class ARSetup : IBqlTable { }

	public class ARPayment : IBqlTable
	{
		public abstract class docType : IBqlField { }
		public virtual string DocType { get; set; }
		public virtual decimal? CuryOrigDocAmt { get; set; }
		public virtual decimal? CuryUnappliedBal { get; set; }
	}

	public class ARAdjust : IBqlTable
	{
		public abstract class adjdRefNbr : IBqlField { }
		public virtual string AdjdRefNbr { get; set; }
		public abstract class curyAdjgAmt : IBqlField { }
		public virtual decimal? CuryAdjgAmt { get; set; }
		public abstract class curyAdjgPPDAmt : IBqlField { }
		public virtual decimal? CuryAdjgPPDAmt { get; set; }
		public virtual decimal? CuryDocBal { get; set; }
		public virtual bool? Voided { get; set; }
	}

	public class ARInvoice : IBqlTable
	{
		public virtual string RefNbr { get; set; }
		public virtual decimal? CuryDocBal { get; set; }
		public virtual decimal? CuryDiscBal { get; set; } = 0m;
	}

	public class ARPaymentEntry : PXGraph
	{
		public PXSelect<ARPayment> Document;
		public PXSelect<ARAdjust> Adjustments;
		public PXSelect<ARInvoice> Invoices;
		public PXAction<ARPayment> loadInvoices;

		public ARPaymentEntry()
		{
			Document = new PXSelect<ARPayment>(this);
			Adjustments = new PXSelect<ARAdjust>(this);
			Invoices = new PXSelect<ARInvoice>(this);
			// The setup row is inserted in memory here, whereas Acumatica's ARPaymentEntry reads
			// ARSetup from the database.
			new PXSelect<ARSetup>(this).Insert(new ARSetup());
		}

		protected virtual void LoadInvoices()
		{
			foreach (ARInvoice invoice in Invoices.Select())
			{
				Adjustments.Cache.SetValueExt<ARAdjust.adjdRefNbr>(Adjustments.Insert(new ARAdjust()), invoice.RefNbr);
			}
		}

		protected virtual void ARAdjust_AdjdRefNbr_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
		{
			ARAdjust adj = (ARAdjust)e.Row;
			ARInvoice invoice = Invoice(adj);
			adj.CuryAdjgPPDAmt = invoice.CuryDiscBal;
			adj.CuryAdjgAmt = Math.Min(invoice.CuryDocBal.Value - invoice.CuryDiscBal.Value, Document.Current.CuryUnappliedBal.Value);
			ARAdjust_CuryAdjgAmt_FieldUpdated(sender, e);
		}

		// Keeps the line's and the payment's balances
		protected virtual void ARAdjust_CuryAdjgAmt_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
		{
			ARAdjust adj = (ARAdjust)e.Row;
			adj.CuryDocBal = Invoice(adj).CuryDocBal - adj.CuryAdjgAmt - adj.CuryAdjgPPDAmt;
			Document.Current.CuryUnappliedBal = Document.Current.CuryOrigDocAmt - Adjustments.Select().Sum(a => a.CuryAdjgAmt);
		}

		protected virtual void ARAdjust_CuryAdjgPPDAmt_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => ARAdjust_CuryAdjgAmt_FieldUpdated(sender, e);

		private ARInvoice Invoice(ARAdjust adj) => Invoices.Select().First(i => i.RefNbr == adj.AdjdRefNbr);
	}
}

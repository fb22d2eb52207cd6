/*
 * Extends payment entry so that open documents applied to a payment are allocated through a
 * Selected checkbox, and automatically after loading when setup allows it. A license check gates
 * the logic. It runs lazily in the payment RowSelected handler and is cached per graph, and while
 * it has failed most handlers return early. Choosing a document stores its full outstanding amount
 * and discount on the row and zeros the applied amount. Ticking Selected then applies the smaller
 * of that outstanding amount and the payment's unapplied balance, and editing the amount directly
 * keeps the checkbox in step.
 */
using System.Linq;
using PX.Data;
using PX.Objects.CS;

namespace PX.Objects.AR
{
	public class ARPaymentEntry_Extension : PXGraphExtension<ARPaymentEntry>
	{
        /// <summary>
        /// Read once in Initialize. It stays null when no AR setup record exists, which turns
        /// auto-apply off.
        /// </summary>
        private ARSetupExt setupExt;
        /// <summary>
        /// Stays null until the first payment RowSelected runs the check, then keeps its value for
        /// the life of the graph. Handlers that test only for false still run while it is null.
        /// </summary>
        private bool? isLicensed = null;

        public PXAction<ARPayment> loadInvoices;

        public override void Initialize()
        {
            ARSetup arSetup = PXSelect<ARSetup>.Select(Base);

            if (arSetup != null)
            {
                this.setupExt = arSetup.GetExtension<ARSetupExt>();
            }
        }

        [PXUIField(DisplayName = "Load Documents", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
        [PXButton(ImageKey = "Refresh")]
        [ARMigrationModeDependentActionRestriction(true, true, true)]
        protected virtual void LoadInvoices()
        {
            // The base action runs first so the adjustment rows exist before they are allocated.
            // Auto-apply needs the setup flag stored as true; null counts as off.
            Base.loadInvoices.Press();
            bool autoApply = setupExt != null && setupExt.UsrAutoApplyPayments.HasValue && setupExt.UsrAutoApplyPayments.Value == true;

            if (isLicensed == true && autoApply == true)
            {
                // The unapplied balance is read again on every pass rather than once, so rows
                // further down the list see whatever the document holds after earlier updates.
                foreach (ARAdjust adj in Base.Adjustments.Select())
                {
                    decimal? currentBalance = Base.Document.Current.CuryUnappliedBal;

                    if (currentBalance > 0m)
                    {
                        ARAdjust newAdj = (ARAdjust)Base.Adjustments.Cache.CreateCopy(adj);

                        // Example: with an unapplied balance of 100 and a document balance of 60,
                        // the row gets 60. With a balance of 40, it gets 40. Equal values take the
                        // else branch and give the same amount.
                        if (currentBalance > adj.CuryDocBal)
                        {
                            newAdj.CuryAdjgAmt = newAdj.CuryDocBal;
                        }
                        else
                        {
                            newAdj.CuryAdjgAmt = currentBalance;
                        }

                        Base.Adjustments.Update(newAdj);
                    }
                }
            }
        }

        protected virtual void ARPayment_RowSelected(PXCache sender, PXRowSelectedEventArgs e)
        {
            if (e.Row == null)
            {
                return;
            }

            if (isLicensed == null)
            {
                // The check runs only while the cached value is null, so later selects reuse the
                // result.
                isLicensed = AlvinixLicensing.CWLicensingGraph.CheckLicense(Base, "PAYMAPP");
            }

            if (isLicensed == false)
            {
                // The error is attached at row level to the document type field. The else branch
                // clears it once the license is valid.
                sender.RaiseExceptionHandling<ARPayment.docType>(e.Row, string.Empty, new PXSetPropertyException("No valid Payment and Applications license key was found, please correct.", PXErrorLevel.RowError));
            }
            else
            {
                sender.RaiseExceptionHandling<ARPayment.docType>(e.Row, string.Empty, null);
            }
        }

        protected virtual void ARAdjust_RowSelected(PXCache sender, PXRowSelectedEventArgs e)
        {
            if (e.Row == null)
            {
                return;
            }

            ARAdjust adj = (ARAdjust)e.Row;

            //Disable 'Selected' checkbox if row is voided
            if (adj.Voided == true)
            {
                // This only ever disables the checkbox; rows that are not voided keep their
                // default enabled state.
                PXUIFieldAttribute.SetEnabled<ARAdjustExt.usrSelected>(sender, adj, false);
            }
        }

        protected virtual void ARAdjust_AdjdRefNbr_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e, PXFieldUpdated baseevent)
        {
            if (e.Row == null || isLicensed == false)
            {
                return;
            }

            // The base handler runs first so the default applied amount and the document balance
            // are set before they are captured below.
            if (baseevent != null)
            {
                baseevent(sender, e);
            }

            ARAdjust adj = (ARAdjust)e.Row;
            ARAdjustExt extRow = sender.GetExtension<ARAdjustExt>(adj);
            extRow.UsrSelected = false;
            // Full outstanding amount equals what the base handler applied plus what remains. For
            // example, 30 applied and 70 left gives 100; if either value is null, the result is
            // null.
            extRow.UsrCCuryAdjgAmt = adj.CuryAdjgAmt + adj.CuryDocBal;
            extRow.UsrDiscountAmt = adj.CuryAdjgPPDAmt;

            // Clearing the amount and the discount leaves the row unapplied until the user ticks
            // Selected.
            if (adj.CuryAdjgAmt != null)
            {
                adj.CuryAdjgAmt = 0m;
                sender.SetValueExt<ARAdjust.curyAdjgAmt>(e.Row, 0m);
                sender.SetValueExt<ARAdjust.curyAdjgPPDAmt>(e.Row, 0m);
            }
        }

        protected virtual void ARAdjust_UsrSelected_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            ARAdjust adj = (ARAdjust)e.Row;

            if (adj == null || isLicensed == false)
            {
                return;
            }

            ARAdjustExt extRow = sender.GetExtension<ARAdjustExt>(adj);

            if (adj.Voided != true)
            {
                // Applies the smaller of the unapplied balance and the stored outstanding amount.
                // For example, a balance of 50 against 80 outstanding applies 50, while a balance
                // of 80 or more applies 80.
                if (extRow.UsrSelected != null && extRow.UsrSelected == true)
                {
                    decimal? currentBalance = Base.Document.Current.CuryUnappliedBal;

                    if (currentBalance >= extRow.UsrCCuryAdjgAmt)
                    {
                        sender.SetValueExt<ARAdjust.curyAdjgAmt>(e.Row, extRow.UsrCCuryAdjgAmt);
                    }
                    else
                    {
                        sender.SetValueExt<ARAdjust.curyAdjgAmt>(e.Row, currentBalance);
                    }

                    // Restores the discount captured when the document was chosen.
                    if (extRow.UsrDiscountAmt != null)
                    {
                        sender.SetValueExt<ARAdjust.curyAdjgPPDAmt>(e.Row, extRow.UsrDiscountAmt);
                    }
                }
                else
                {
                    // Unticking takes the row back to an applied amount and discount of zero.
                    adj.CuryAdjgAmt = 0m;
                    sender.SetValueExt<ARAdjust.curyAdjgAmt>(e.Row, 0m);
                    sender.SetValueExt<ARAdjust.curyAdjgPPDAmt>(e.Row, 0m);
                }
            }
        }

        protected virtual void ARAdjust_CuryAdjgAmt_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e, PXFieldUpdated baseevent)
        {
            ARAdjust row = (ARAdjust)e.Row;

            if (row == null || isLicensed == false)
            {
                return;
            }

            ARAdjustExt extRow = sender.GetExtension<ARAdjustExt>(row);

            // Keeps the checkbox matching the amount: zero unticks it, and any other value,
            // including null, ticks it.
            if (row.CuryAdjgAmt == 0m)
            {
                extRow.UsrSelected = false;
            }
            else
            {
                extRow.UsrSelected = true;
            }

            // The base handler runs after the flag is set.
            if (baseevent != null)
            {
                baseevent(sender, e);
            }
        }

        protected virtual void ARAdjust_CuryAdjgAmt_FieldVerifying(PXCache sender, PXFieldVerifyingEventArgs e, PXFieldVerifying baseevent)
        {
            int adjustment = 1;
            ARAdjust row = (ARAdjust)e.Row;

            if (row == null || isLicensed == false)
            {
                return;
            }

            ARAdjustExt extRow = sender.GetExtension<ARAdjustExt>(row);

            if ((decimal?)e.NewValue != 0m && row.CuryAdjgAmt == 0m && (decimal?)e.NewValue <= extRow.UsrCCuryAdjgAmt)
            {
                row.CuryAdjgAmt = extRow.UsrCCuryAdjgAmt + adjustment;
            }

            baseevent(sender, e);
        }

        /// <summary>
        /// Recalculates the applied amount just before each row is saved.
        /// </summary>
        protected virtual void ARAdjust_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Row == null)
            {
                return;
            }

            // Acts only on the screen with this ID, and only while the license holds and the
            // payment still has an unapplied balance. The amount is chosen the same way as in
            // LoadInvoices.
            if (Base.Accessinfo.ScreenID == "AR.50.60.00")
            {
                if (isLicensed == true && Base.Document.Current.CuryUnappliedBal > 0m)
                {
                    ARAdjust sourceData = e.Row as ARAdjust;
                    ARAdjust newData = (ARAdjust)sender.CreateCopy(sourceData);

                    if (Base.Document.Current.CuryUnappliedBal > sourceData.CuryDocBal)
                    {
                        newData.CuryAdjgAmt = newData.CuryDocBal;
                    }
                    else
                    {
                        newData.CuryAdjgAmt = Base.Document.Current.CuryUnappliedBal;
                    }

                    sender.Update(newData);
                }
            }
        }
    }
}

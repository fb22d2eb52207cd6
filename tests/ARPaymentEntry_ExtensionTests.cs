/*
 * Checks the payment customization against the stub host. Open builds the graph with its
 * extensions and forces the licence flag by reflection when asked. It sets auto-apply on the
 * ARSetup row, inserts a payment of 100 and two invoices, and presses loadInvoices. Lines flattens
 * every line into one string so a whole grid is asserted at once. Each test then raises field
 * changes, RowSelected or Persist and checks lines, the unapplied balance, row errors or enabled
 * flags.
 */
using System.Linq;
using System.Reflection;
using PX.Data;
using PX.Objects.AR;
using Xunit;

namespace PaymentApplications.Tests
{
	public class ARPaymentEntry_ExtensionTests
	{
		// Payment 100, invoices "1" (60, discount 2) and "2" (70), loaded as on the screen
		private static ARPaymentEntry Open(bool licensed, bool autoApply = true)
		{
			ARPaymentEntry graph = PXGraph.CreateInstance<ARPaymentEntry>();
			ARPaymentEntry_Extension extension = graph.GetExtension<ARPaymentEntry_Extension>();
			if (licensed)
			{
				// The stub licence server refuses every key, so the private flag is set directly
				// to reach the licensed paths.
				typeof(ARPaymentEntry_Extension).GetField("isLicensed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(extension, true);
			}
			PXSelect<ARSetup>.Select(graph).GetExtension<ARSetupExt>().UsrAutoApplyPayments = autoApply;
			graph.Document.Cache.RaiseRowSelected(graph.Document.Insert(new ARPayment { CuryOrigDocAmt = 100m, CuryUnappliedBal = 100m }));
			graph.Invoices.Insert(new ARInvoice { RefNbr = "1", CuryDocBal = 60m, CuryDiscBal = 2m });
			graph.Invoices.Insert(new ARInvoice { RefNbr = "2", CuryDocBal = 70m });
			extension.loadInvoices.Press();
			return graph;
		}

		// Applied, balance, Selected and Outstanding Amount of each line
		private static string Lines(ARPaymentEntry graph)
		{
			return string.Join(", ", graph.Adjustments.Select().Select(a => $"{a.CuryAdjgAmt} {a.CuryDocBal} {a.GetExtension<ARAdjustExt>().UsrSelected} {a.GetExtension<ARAdjustExt>().UsrCCuryAdjgAmt}"));
		}

		[Fact]
		public void RefusedLicenceShowsErrorAndLineHandlersDoNothing()
		{
			ARPaymentEntry graph = Open(false);
			Assert.Equal("No valid Payment and Applications license key was found, please correct.", graph.Document.Cache.Errors[graph.Document.Current].Message);
			ARAdjust line = graph.Adjustments.Select()[0];
			graph.Adjustments.Cache.SetValueExt<ARAdjust.curyAdjgAmt>(line, 5m);
			Assert.Null(line.GetExtension<ARAdjustExt>().UsrSelected);
		}

		[Fact]
		public void LoadDocumentsAppliesPaymentInOrder()
		{
			ARPaymentEntry graph = Open(true);
			Assert.Equal("60 0 True 58, 40 30 True 70", Lines(graph));
			Assert.Equal(0m, graph.Document.Current.CuryUnappliedBal);
		}

		[Fact]
		public void WithoutAutoApplySelectingAndTypingApplyTheLines()
		{
			ARPaymentEntry graph = Open(true, false);
			ARAdjust[] lines = graph.Adjustments.Select().ToArray();
			PXCache cache = graph.Adjustments.Cache;
			ARPayment payment = graph.Document.Current;
			Assert.Equal("0 60 False 58, 0 70 False 70", Lines(graph));
			Assert.Equal(100m, payment.CuryUnappliedBal);

			cache.SetValueExt<ARAdjustExt.usrSelected>(lines[1], true);
			cache.SetValueExt<ARAdjustExt.usrSelected>(lines[0], true);
			Assert.Equal("30 28 True 58, 70 0 True 70", Lines(graph));
			Assert.Equal(0m, payment.CuryUnappliedBal);

			cache.SetValueExt<ARAdjustExt.usrSelected>(lines[1], false);
			Assert.Equal(70m, payment.CuryUnappliedBal);
			cache.SetValueExt<ARAdjust.curyAdjgAmt>(lines[1], 5m);
			Assert.True(lines[1].GetExtension<ARAdjustExt>().UsrSelected);
			cache.SetValueExt<ARAdjust.curyAdjgAmt>(lines[1], 0m);
			Assert.False(lines[1].GetExtension<ARAdjustExt>().UsrSelected);
		}

		[Fact]
		public void VoidedLineCannotBeSelected()
		{
			ARPaymentEntry graph = Open(true);
			ARAdjust[] lines = graph.Adjustments.Select().ToArray();
			PXCache cache = graph.Adjustments.Cache;
			lines[0].Voided = true;
			cache.RaiseRowSelected(lines[0]);
			cache.RaiseRowSelected(lines[1]);
			Assert.False(cache.Enabled[(lines[0], "usrSelected")]);
			// Only the voided line gets an entry; the other line's enabled state is never set.
			Assert.False(cache.Enabled.ContainsKey((lines[1], "usrSelected")));
		}

		[Theory]
		[InlineData("AR.50.60.00", "60 0 True 58, 40 30 True 70")]
		[InlineData("AR.30.20.00", "0 60 False 58, 0 70 False 70")]
		public void SavingFromPaymentsScreenAppliesWhatIsLeft(string screenID, string lines)
		{
			ARPaymentEntry graph = Open(true, false);
			graph.Accessinfo.ScreenID = screenID;
			graph.Persist();
			Assert.Equal(lines, Lines(graph));
		}
	}
}

/*
 * Adds three fields to each payment application row: a stored, read-only outstanding amount, an
 * unstored discount amount held for later reuse, and a stored Selected flag. The payment entry
 * extension fills these fields and reacts to them.
 */
using PX.Data;

namespace PX.Objects.AR
{
    public class ARAdjustExt : PXCacheExtension<PX.Objects.AR.ARAdjust>
    {
		#region UsrCCuryAdjgAmt
		public abstract class usrCCuryAdjgAmt : PX.Data.IBqlField { }
		[PXDBDecimal()]
		[PXUIField(DisplayName = "Outstanding Amount", Enabled = false)]
		public virtual decimal? UsrCCuryAdjgAmt { get; set; }
		#endregion

		#region UsrDiscountAmt
		public abstract class usrDiscountAmt : PX.Data.IBqlField { }
		[PXDecimal()]
		public virtual decimal? UsrDiscountAmt { get; set; }
		#endregion

        #region UsrSelected
        public abstract class usrSelected : PX.Data.IBqlField { }
        [PXDBBool()]
        [PXUIField(DisplayName = "Selected")]
        public virtual bool? UsrSelected { get; set; }
        #endregion
    }
}

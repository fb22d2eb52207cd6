/*
 * Adds a stored Auto Apply Payments flag to AR setup, defaulting to true. Payment entry reads it
 * after loading documents.
 */
using PX.Data;

namespace PX.Objects.AR
{
    public class ARSetupExt : PXCacheExtension<PX.Objects.AR.ARSetup>
    {
        #region UsrAutoApplyPayments
        public abstract class usrAutoApplyPayments : PX.Data.IBqlField { }
        [PXDBBool()]
        [PXDefault(true, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Auto Apply Payments")]
        public virtual bool? UsrAutoApplyPayments { get; set; }
        #endregion
    }
}

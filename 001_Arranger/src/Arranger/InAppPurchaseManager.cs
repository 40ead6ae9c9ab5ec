/*
 * Adds nothing to InAppPurchaseManagerBase beyond a parameterless constructor.
 */
using SharedClasses;

namespace Arranger
{
    class InAppPurchaseManager : InAppPurchaseManagerBase
    {
        public InAppPurchaseManager()
            :base()
        {
        }   
    }
}

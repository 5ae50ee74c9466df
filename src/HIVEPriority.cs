using Grasshopper.Kernel;
using HIVE.Utilities;

namespace HIVE
{
    /// <summary>
    /// Loaded by Grasshopper before any of the plug-in's components: the end-user licence agreement gates loading.
    /// </summary>
    public class HIVEPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// Returning Abort stops Grasshopper from loading the plug-in. The stored acceptance is
        /// checked first, so the dialog appears only when none is found.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            if (EULAStore.UserAcceptedEULA())
                return GH_LoadingInstruction.Proceed;

            if (!EULAStore.ShowEULADialog())
                return GH_LoadingInstruction.Abort;

            EULAStore.SaveEncryptedAcceptance("Accepted");
            return GH_LoadingInstruction.Proceed;
        }
    }
}

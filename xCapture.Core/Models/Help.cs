/*
 * Declares a model with no members beyond ModelBase<Help>.
 */
using SimpleMvvmToolkit;

namespace xCapture.Core.Models {
    public class Help : ModelBase<Help>
    {
    }
}

/*
 * Holds an IAgtPCIEControl given at construction and passes package-check calls through to it,
 * returning its integer result unchanged.
 */
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public class ControlCOMWrapper
    {
        private AgtPCIE.IAgtPCIEControl Control;
        public ControlCOMWrapper(AgtPCIE.IAgtPCIEControl control)
        {
            Control = control;
        }

        /// <summary>
        /// Does no checking of its own, so invalid handles or package names are handled by the
        /// wrapped control.
        /// </summary>
        public int SWPackageCheck(int portHandle, string package)
        {
            return Control.SWPackageCheck(portHandle, package);
        }
    }
}

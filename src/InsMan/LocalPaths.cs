/*
 * Relative paths, separated by backslashes, of bundled PDF documents under DATA\File, held as
 * instance fields that callers can reassign.
 */
namespace InsMan
{
    public class LocalPaths
    {
        public string Privacypolicy = "DATA\\File\\Privacypolicy.pdf";

        public string AsManual = "DATA\\File\\TakeOverFromAnotherPC_As.pdf";

        public string DesignerManual = "DATA\\File\\TakeOverFromAnotherPC_Designer.pdf";

        public string OpenLicense = "DATA\\File\\LibraryUsedByNorthwindWebInstaller.pdf";
    }
}

/*
 * What GetClassificationStatus decides to do with a file's classification.
 */
namespace SysazoDDCPro
{
    public enum EClassificationStatus
    {
        Declassify,
        Classify,
        Reclassify,
        None
    }
}

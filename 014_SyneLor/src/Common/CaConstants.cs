/*
 * Two shared string values, declared as reassignable static fields rather than const.
 */
namespace SyneLor.Common
{
    public static class CaConstants
    {
        public static string CONNECTIONPOINT_ID_PREFIX = "ConnectionPoint";
        public static string DefaultTransaction = "ContentAuthoringOperation";
    }
}

/*
 * An integer event code plus three string argument fields.
 */
namespace Script.PriviNex.Analytics
{
    public struct PriviNexTrackedActivityEvent
    {
        public int EventCode;
        public string StrArg1;
        public string StrArg2;
        public string StrArg3;
    }
}

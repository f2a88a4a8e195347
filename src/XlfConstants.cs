namespace Telvovio.Psr.Server
{
    /// <summary>Message codes of this module that are named rather than written as numbers.</summary>
    public static class XlfConstants
    {
        public const int PSR31955043 = 31955043;
        public const int FOP31955044 = 31955044;
        public const int FOP31955045 = 31955045;
        public const int FOP31955047 = 31955047;
        public const int PSR31955065 = 31955065;
    }
}

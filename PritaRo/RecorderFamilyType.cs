namespace PritaRo
{
    public static class RecorderFamilyType
    {
        public enum FamilyType
        {
            /// <summary>
            /// The values are fixed and not sequential; keep them as they are when adding members.
            /// </summary>
            marchr5Mobile = 257,
            marchRMP = 32768,
            marchRMP_UTG = 32769,
            marchRMP_ELS = 32771
        }
    }
}

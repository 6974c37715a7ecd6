namespace EOPGPWin
{
    public static class EncFileExtStorage
    {
        public const string ENC_FILE_EXTENSION = ".pgp";
        public const string SIGNATURE_FILE_EXTENSION = ".sig";
    }
}

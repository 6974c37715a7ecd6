/*
 * Extends a decryption/verification result with the input and output file paths and an IO error
 * flag. The constructor passes the base constructor's values from an existing result, then sets
 * both paths. IOError starts false and is set only by callers.
 */
using BRAVAVO.Logic;

namespace EOPGPWin
{
    public class FSFileDecryptionVerificationResult : DecryptionVerificationResult
    {
        bool _ioError;
        public bool IOError
        {
            get { return _ioError; }
            set { _ioError = value; }
        }

        string _inputFilePath;
        public string InputFilePath
        {
            get { return _inputFilePath; }
            set { _inputFilePath = value; }
        }

        string _outputFilePath;
        public string OutputFilePath
        {
            get { return _outputFilePath; }
            set { _outputFilePath = value; }
        }

        public FSFileDecryptionVerificationResult(DecryptionVerificationResult dvr, string inputFilePath, string outputFilePath)
            : base(dvr.Decrypted, dvr.Verified, dvr.Message, dvr.SignatureInfo, dvr.PassphraseProvided, dvr.IntegrityProtected, dvr.IntegrityVerified, dvr.PassphraseError)
        {
            InputFilePath = inputFilePath;
            OutputFilePath = outputFilePath;
        }
    }
}

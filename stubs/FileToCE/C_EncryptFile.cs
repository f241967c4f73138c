using System;

// Stand-in for FileToCE, an outside file-encryption component that cannot be had here.
namespace FileToCE
{
    public class C_EncryptFile
    {
        public C_EncryptFile(string key, int maxLength)
        {
        }

        public byte[] DecyptoFileToByte(string path, ref string error)
        {
            throw new NotImplementedException();
        }
    }
}

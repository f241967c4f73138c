using System.IO;

// Stand-in for FileToCE, an outside file-encryption component that cannot be had here.
// 此处不加解密：读出明文文件，并说明文件未加密（下载代码接受此情形）
namespace FileToCE
{
    public class C_EncryptFile
    {
        public C_EncryptFile(string key, int maxLength)
        {
        }

        public byte[] DecyptoFileToByte(string path, ref string error)
        {
            error = "文件未加密";
            return File.ReadAllBytes(path);
        }
    }
}

/*
 * Turns plain text into an encrypted string through Encrypt, and back through Decrypt.
 */
namespace Core.SaveSystem
{
    public interface IEncryptionService
    {
        string Encrypt(string plainText);
        string Decrypt(string encryptedText);
    }
}

/*
 * Declares a pair of string-to-string transforms: Encrypt and its inverse Decrypt.
 */
namespace BeasBusiness.Others.Shared;

public interface ISessionEncryptionService
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}

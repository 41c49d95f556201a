using System;
using System.Security.Cryptography;
using System.Text;

namespace XLibAndroidInAppBilling2
{
    /// <summary>
    /// Checks a purchase's signature locally: Google Play signs the purchase JSON with the app's
    /// key (SHA1withRSA); the base64 public key is the X.509 one from the Play Console.
    /// </summary>
    static class InAppBillingSecurity
    {
        public static bool VerifyPurchase(string base64EncodedPublicKey, string signedData, string signature)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64EncodedPublicKey), out _);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
    }
}

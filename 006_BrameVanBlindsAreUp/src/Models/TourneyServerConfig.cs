/*
 * Shared XML and crypto helpers for the tourney client and server messages. ToXml turns any
 * serializable object into compact XML using one static writer settings object whose indent flag
 * is switched for each call. Two RSA key pairs, one for the client role and one for the server
 * role, are each created lazily once behind a double-checked lock. The public-key getters derive a
 * public-only copy from the matching private key. Incoming payloads are decoded in the order
 * base64, AES-CBC decrypt, Deflate decompress, XML deserialize, with the key size and IV read from
 * a short header in front of the ciphertext.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using XLib.IO;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using XLib;

namespace BrameVan.BlindsAreUp.Models;

public static class TourneyServerConfig
{
    /// <summary>
    /// PKCS#1 v1.5 padding shared by RSAEncrypt and RSADecrypt, so both ends of an exchange use the
    /// same scheme.
    /// </summary>
    public static readonly RSAEncryptionPadding RSAPadding = RSAEncryptionPadding.Pkcs1;

    private static XmlWriterSettings _xmlWriterSettings;
    private static XmlSerializerNamespaces _xmlNamespaces;

    /// <summary>
    /// Settings are built once: no XML declaration, UTF-8, newlines inside values entitized so
    /// output stays on one line, and indentation off by default.
    /// </summary>
    static TourneyServerConfig()
    {
        _xmlWriterSettings = new();
        _xmlWriterSettings.ConformanceLevel = ConformanceLevel.Document;
        _xmlWriterSettings.Encoding = Encoding.UTF8;
        _xmlWriterSettings.OmitXmlDeclaration = true;
        _xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;
        _xmlWriterSettings.Indent = false;

        _xmlNamespaces = new();
        // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi and
        // xsd namespace declarations to the root element.
        _xmlNamespaces.Add("", "");
    }

    //PUBLIC UTILITIES
    [RequiresUnreferencedCode("Members from serialized types may be trimmed if not referenced directly")]
    public static string? ToXml(object o, bool prettyIndent = false)
    {
        // The settings object is static and shared, so Indent is set for this call and reset in
        // the finally block; a pretty-printed call therefore does not leave later calls indented.
        _xmlWriterSettings.Indent = prettyIndent;

        try
        {
            StringBuilder sb = new StringBuilder();
            // Built from the runtime type, so a derived object serializes with its own members
            // rather than those of a declared base type.
            XmlSerializer xs = new XmlSerializer(o.GetType());

            using (StringWriter sw = new XStringWriterUTF8(sb))
            using (XmlWriter writer = XmlWriter.Create(sw, _xmlWriterSettings))
            {
                xs.Serialize(writer, o, _xmlNamespaces);
            }

            // Read only after both using blocks have closed, because disposing the XmlWriter
            // flushes its buffered output into sb.
            return sb.ToString();
        }
        catch (Exception e)
        {
            // Any serialization failure is logged and reported to the caller as null rather than
            // thrown.
            XLog.Error(e);
            return null;
        }
        finally
        {
            _xmlWriterSettings.Indent = false;
        }
    }

    //PUBLIC SECURITY

    static RSACryptoServiceProvider? _clientRSAPublicKey = null;
    /// <summary>
    /// Each key has its own lock, so creating one key does not block callers waiting on another.
    /// </summary>
    static object _clientRSAPublicKeyLock = new object();

    /// <summary>
    /// Filled on the first call to GetClientRSAPublicKeyXml that finds a public key; while none
    /// exists it stays null and each call tries again.
    /// </summary>
    static string? _clientRSAPublicKeyXml = null;

    static RSACryptoServiceProvider? _clientRSAPrivateKey = null;
    static object _clientRSAPrivateKeyLock = new object();

    static RSACryptoServiceProvider? _serverRSAPublicKey = null;
    static object _serverRSAPublicKeyLock = new object();

    static RSACryptoServiceProvider? _serverRSAPrivateKey = null;
    static object _serverRSAPrivateKeyLock = new object();

    static SHA1 _sha1 = SHA1.Create();

    /// <summary>
    /// ToXmlString(false) exports only the modulus and exponent, and importing that into a new
    /// provider gives a key that can encrypt but not decrypt. Returns null if the private key could
    /// not be created, and retries on the next call.
    /// </summary>
    public static async Task<RSACryptoServiceProvider?> GetClientRSAPublicKey()
    {
        if (_clientRSAPublicKey == null && await GetClientRSAPrivateKey() is RSACryptoServiceProvider rk)
        {
            lock (_clientRSAPublicKeyLock)
            {
                // Rechecked inside the lock so two concurrent first callers create only one
                // provider.
                if (_clientRSAPublicKey == null && rk != null)
                {
                    _clientRSAPublicKey = new RSACryptoServiceProvider();
                    _clientRSAPublicKey.FromXmlString(rk.ToXmlString(false));
                }
            }
        }

        return _clientRSAPublicKey;
    }

    public static async Task<string?> GetClientRSAPublicKeyXml()
    {
        if (_clientRSAPublicKeyXml == null)
        {
            _clientRSAPublicKeyXml = (await GetClientRSAPublicKey())?.ToXmlString(false);
        }

        return _clientRSAPublicKeyXml;
    }

    /// <summary>
    /// Generation runs on a thread-pool task so the caller is not blocked while the 1024-bit pair
    /// is built; the lock plus the recheck inside it makes concurrent first callers share one key.
    /// </summary>
    public static async Task<RSACryptoServiceProvider?> GetClientRSAPrivateKey()
    {
        if (_clientRSAPrivateKey == null)
        {
            await Task.Run(() =>
            {
                lock (_clientRSAPrivateKeyLock)
                {
                    if (_clientRSAPrivateKey == null)
                    {
                        try
                        {
                            // With a key container name the Windows CSP loads the pair stored
                            // under that name, or creates and stores one, so the key stays the
                            // same across runs; on other platforms a new pair is generated in each
                            // process.
                            if (XPlatform.IsWindows)
                            {
                                CspParameters param = new CspParameters();
                                param.KeyContainerName = "TourneyServer.ClientRSA";
                                _clientRSAPrivateKey = new RSACryptoServiceProvider(1024, param);
                            }
                            else
                            {
                                _clientRSAPrivateKey = new RSACryptoServiceProvider(1024);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and the field stays null, so this call returns
                            // null and a later call tries again.
                            XLog.Error(ex);
                        }
                    }
                }
            });
        }

        return _clientRSAPrivateKey;
    }

    /// <summary>
    /// Same derivation as GetClientRSAPublicKey, applied to the server key pair.
    /// </summary>
    public static async Task<RSACryptoServiceProvider?> GetServerRSAPublicKey()
    {
        if (_serverRSAPublicKey == null && await GetServerRSAPrivateKey() is RSACryptoServiceProvider sk)
        {
            lock (_serverRSAPublicKeyLock)
            {
                if (_serverRSAPublicKey == null && sk != null)
                {
                    _serverRSAPublicKey = new RSACryptoServiceProvider();
                    _serverRSAPublicKey.FromXmlString(sk.ToXmlString(false));
                }
            }
        }

        return _serverRSAPublicKey;
    }

    /// <summary>
    /// Mirrors GetClientRSAPrivateKey with a different container name, so the client and server
    /// roles hold distinct keys even in one process.
    /// </summary>
    public static async Task<RSACryptoServiceProvider?> GetServerRSAPrivateKey()
    {
        if (_serverRSAPrivateKey == null)
        {
            await Task.Run(() =>
            {
                lock (_serverRSAPrivateKeyLock)
                {
                    if (_serverRSAPrivateKey == null)
                    {
                        try
                        {
                            if (XPlatform.IsWindows)
                            {
                                CspParameters param = new CspParameters();
                                param.KeyContainerName = "TourneyServer.ServerRSA";
                                _serverRSAPrivateKey = new RSACryptoServiceProvider(1024, param);
                            }
                            else
                            {
                                _serverRSAPrivateKey = new RSACryptoServiceProvider(1024);
                            }
                        }
                        catch (Exception ex)
                        {
                            XLog.Error(ex);
                        }
                    }
                }
            });
        }

        return _serverRSAPrivateKey;
    }

    /// <summary>
    /// Encryption needs only the public part, so rk may be a public-only key. With a 1024-bit key
    /// and PKCS#1 padding, data can be at most 128 - 11 = 117 bytes, which a 32-byte AES key fits
    /// within.
    /// </summary>
    public static byte[] RSAEncrypt(byte[] data, RSACryptoServiceProvider rk)
    {
        return rk.Encrypt(data, RSAPadding);
    }

    public static byte[] RSADecrypt(byte[] data, RSACryptoServiceProvider rk)
    {
        // An empty array passes through unchanged, so a sender can signal that there is no
        // encrypted content by sending zero bytes.
        if (data.Length == 0) // No encryption required
        {
            return data;
        }

        return rk.Decrypt(data, RSAPadding);
    }

    public static byte[] CreateRandomBytes(int length)
    {
        return RandomNumberGenerator.GetBytes(length);
    }

    public static byte[] NewAesKey()
    {
        // 32 bytes × 8 = 256 bits, the largest AES key size.
        return CreateRandomBytes(32); //256 bit
    }

    [RequiresUnreferencedCode("Members from serialized types may be trimmed if not referenced directly")]
    public static object? AESDeserialiseDecompressDecryptFromBase64(string base64, byte[] key, Type type)
    {
        // FromBase64String throws FormatException on malformed input, and this method does not
        // catch it.
        byte[] compressedBytes = Convert.FromBase64String(base64);

        return AESDeserialiseDecompressDecrypt(compressedBytes, key, type);
    }

    [RequiresUnreferencedCode("Members from serialized types may be trimmed if not referenced directly")]
    public static object? AESDeserialiseDecompressDecrypt(byte[] compressedBytesWithIVAndSize, byte[] key, Type type)
    {
        object? retValue;

        if (compressedBytesWithIVAndSize == null)
        {
            throw new ArgumentException("No data given");
        }

        if (compressedBytesWithIVAndSize.Length == 0)
        {
            return null;
        }

        if (key == null || key.Length == 0)
        {
            throw new ArgumentException("No key given");
        }

        // Rejects buffers too short for the two Int16 reads; an IV length larger than the bytes
        // that follow makes the copy loop throw IndexOutOfRangeException instead.
        if (compressedBytesWithIVAndSize.Length < 8)
        {
            throw new ArgumentException("Invalid input data");
        }

        // The key size comes from the header, not from key.Length; a size Aes does not support
        // makes the KeySize setter throw CryptographicException.
        short keySizeInBits = BitConverter.ToInt16(compressedBytesWithIVAndSize, 0);

        short ivSize = BitConverter.ToInt16(compressedBytesWithIVAndSize, 2);

        byte[] iv = new byte[ivSize];

        // For example, an IV length of 16 copies bytes 4 through 19, and the ciphertext then
        // starts at offset 20.
        for (int i = 0; i < ivSize; i++)
        {
            iv[i] = compressedBytesWithIVAndSize[4 + i];
        }

        using (Aes aes = Aes.Create())
        {
            aes.BlockSize = 128;
            aes.KeySize = keySizeInBits;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = iv;
            aes.Key = key;

            using (MemoryStream ms = new MemoryStream(compressedBytesWithIVAndSize))
            using (CryptoStream crStream = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (DeflateStream decompressionStream = new DeflateStream(crStream, CompressionMode.Decompress))
            {
                // Moved past the header after the streams are built but before any read.
                // CryptoStream pulls from ms only when Deserialize reads, so decryption starts at
                // offset 4 + ivSize.
                ms.Position = 4 + ivSize;

                XmlSerializer serializer = new XmlSerializer(type);

                // Decryption, decompression and parsing happen in one streaming pass. A wrong key
                // or corrupt data shows up here as an exception from one of the streams or from
                // the serializer, and it is not caught in this method.
                retValue = serializer.Deserialize(decompressionStream);
            }
        }

        return retValue;
    }
}

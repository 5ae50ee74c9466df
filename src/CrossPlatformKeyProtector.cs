/*
 * Writes a key to a file and reads it back, transforming the bytes according to the platform. On
 * Windows it uses ProtectedData (DPAPI) with CurrentUser scope. Everywhere else it XORs the bytes
 * with the SHA-256 hash of the current user name. LoadProtectedKey reverses whichever transform
 * SaveProtectedKey applied, so the file must be read on the same platform and under the same user.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

public static class CrossPlatformKeyProtector
{
    public static void SaveProtectedKey(string path, byte[] key)
    {
        byte[] protectedData;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            protectedData = ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Mac fallback: XOR with hashed user name
            protectedData = XorWithUserHash(key);
        }
        else
        {
            // Linux fallback
            protectedData = XorWithUserHash(key);
        }

        File.WriteAllBytes(path, protectedData);
    }

    public static byte[] LoadProtectedKey(string path)
    {
        // A missing file yields null rather than an exception.
        if (!File.Exists(path))
            return null;

        var data = File.ReadAllBytes(path);

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Unprotect reverses Protect only for the same Windows user account, and throws a
            // CryptographicException for data that account cannot unprotect.
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return XorWithUserHash(data);
        }
        else
        {
            return XorWithUserHash(data);
        }
    }

    private static byte[] XorWithUserHash(byte[] data)
    {
        string user = Environment.UserName ?? "defaultuser";
        byte[] userKey = Encoding.UTF8.GetBytes(user);

        byte[] hash;
        using (var sha = SHA256.Create())
        {
            hash = sha.ComputeHash(userKey);
        }

        var result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            // The 32-byte hash repeats, so byte i is XORed with hash[i % 32]. Because XOR undoes
            // itself, this one method both protects and restores.
            result[i] = (byte)(data[i] ^ hash[i % hash.Length]);
        }

        return result;
    }
}

/*
 * Computes a file's MD5 digest as an uppercase hex string without separators, throwing
 * FileNotFoundException for a blank path or a missing file.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telmetra.Utility;

public static class FileHelper
{
    public static string GetFileMd5(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) throw new FileNotFoundException($"Cannot find '{filePath}'.");
        using var fileStream = File.OpenRead(filePath);
        using var md5 = MD5.Create();
        var hash = md5.ComputeHash(fileStream);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }
}

/*
 * Maps checksum algorithm ids to hash implementations and display names. It reports which ids
 * can't be used here, creates a hasher for a known id and names an id for display. Callers check
 * an id before creating a hasher for it.
 */
using System;
using System.Security.Cryptography;
using JetBrains.Metadata.Debug;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  public static class ChecksumAlgorithmsHelper
  {
    /// <summary>
    /// An algorithm that can't be used here: one that is unknown, or MD5 where only FIPS algorithms are allowed.
    /// </summary>
    public static bool IsForbiddenAlgorithm(Guid algorithmId) =>
      algorithmId == HashAlgorithms.Md5 ? CryptoConfig.AllowOnlyFipsAlgorithms : algorithmId != HashAlgorithms.Sha1 && algorithmId != HashAlgorithms.Sha256;

    /// <summary>
    /// Throws for any id other than MD5, SHA1 and SHA256, so callers check IsForbiddenAlgorithm
    /// first.
    /// </summary>
    public static HashAlgorithm CreateHashAlgorithm(Guid algorithmId)
    {
      if (algorithmId == HashAlgorithms.Md5) return MD5.Create();
      if (algorithmId == HashAlgorithms.Sha1) return SHA1.Create();
      if (algorithmId == HashAlgorithms.Sha256) return SHA256.Create();
      throw new ArgumentException("Unknown checksum algorithm " + algorithmId, nameof(algorithmId));
    }

    /// <summary>
    /// An unknown id falls back to its Guid text, so a checksum's ToString still names it.
    /// </summary>
    public static string GetName(Guid algorithmId) =>
      algorithmId == HashAlgorithms.Md5 ? "MD5" : algorithmId == HashAlgorithms.Sha1 ? "SHA1" : algorithmId == HashAlgorithms.Sha256 ? "SHA256" : algorithmId.ToString();
  }
}

/*
 * Response metadata for an encrypted firmware package: file name, size, checksum, and separate
 * URLs for the package and its key.
 */
using System;

namespace TransferService.Clients.Ecm.Models.Responses;

public class EncryptedFirmwareDataResponse
{
    public string FileName { get; set; } = default!;
    public ulong FileSize { get; set; }
    public CheckSumResponse CheckSum { get; set; } = default!;
    public Uri GetEncryptedFirmwarePackageUrl { get; set; } = default!;
    public Uri GetEncryptedFirmwareKeyUrl { get; set; } = default!;
}

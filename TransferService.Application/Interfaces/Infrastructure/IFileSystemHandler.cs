using System;
using System.IO;
using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities.Firmware;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Wraps file system access so processors can be tested without touching the disk.
/// </summary>
public interface IFileSystemHandler
{
    /// <summary>
    /// Check for a directory's existence
    /// </summary>
    /// <param name="path">The full path to the directory</param>
    bool DirectoryExists(string path);

    /// <summary>
    /// Check for a files's existence
    /// </summary>
    /// <param name="path">The full path to the file</param>
    bool FileExists(string path);

    /// <summary>
    /// Removes a file from the file system
    /// </summary>
    /// <param name="fullPath">The full path to the file</param>
    void RemoveFile(string fullPath);

    /// <summary>
    /// Removes a directory from the file system
    /// </summary>
    /// <param name="fullPath">The full path to the file</param>
    void RemoveDirectory(string fullPath);

    /// <summary>
    /// Writes <paramref name="content"/> to the specified <paramref name="fullPath"/>.
    /// </summary>
    /// <param name="fullPath">The full path of the file.</param>
    /// <param name="content">The stream that contains the content to write to file.</param>
    Task WriteIntoFileAsync(string fullPath, Stream content);

    /// <summary>
    /// Writes <paramref name="content"/> to the specified <paramref name="fullPath"/>.
    /// </summary>
    /// <param name="fullPath">The full path of the file.</param>
    /// <param name="content">The stream that contains the content to write to file.</param>
    /// <param name="requiredDiskSpace">Size of the file to write information about available space</param>
    /// <param name="progressTracking">The file transferring in kbytes</param>
    Task WriteIntoFileAsyncWithProgressTracking(string fullPath, Stream content, ulong requiredDiskSpace, Action<ulong> progressTracking = null);

    /// <summary>
    /// Open the specified file for reading
    /// </summary>
    /// <param name="fullPath">Full path to a file</param>
    FileStream OpenFileForReading(string fullPath);

    /// <summary>
    /// Method performs the verification of
    /// the checksum compared to the file data
    /// </summary>
    /// <param name="filePath">Path to the file</param>
    /// <param name="checkSum">Checksum type and value</param>
    /// <returns>Verification result</returns>
    Task<bool> VerifyCheckSum(string filePath, CheckSum checkSum);
}

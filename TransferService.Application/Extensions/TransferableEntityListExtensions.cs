using System.Linq;
using TransferService.Application.Models.TransferableEntities;

namespace TransferService.Application.Extensions;

/// <summary>
/// Helpers over entity lists used to size transfers for progress reporting.
/// </summary>
internal static class TransferableEntityListExtensions
{
    /// <summary>
    /// Gets the total size of the list in kilobytes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="entityList"></param>
    /// <returns></returns>
    public static decimal GetTotalSize<T>(this TransferableEntityList<T> entityList) where T : TransferableEntityBase
    {
        // An empty list sums to 0. The unit is whatever SizeInKiloBytes holds on each entity.
        return entityList.Sum(e => e.SizeInKiloBytes);
    }
}
